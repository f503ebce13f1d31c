/*
 * Extension methods that read values from an action item's Details dictionary and use them to fill
 * its display fields. The key readers return a fallback of an empty string or 0 instead of failing
 * when Details is not a Dictionary<string, object> or the key is absent. The Set methods build
 * Property, PropertyStr and Description from those reads, so callers run the Set method for the
 * item's type before display.
 */
using System;
using System.Collections.Generic;
using TALBEVIA.ActionCenter.Entities;

namespace ActionCenter
{
    public static class ActionItemHelpers
    {
        public static string GetBillDate(this ActionItem actionItem)
        {
            try
            {
                var date = actionItem.Details["Bill Month"];

                // Keeps only the text before the first space, so a value "A B" becomes "A"; any
                // failure, including a missing key, lands in the catch and yields "".
                return (date.ToString().Trim().Split(' ')[0]);
            }
            catch
            {
                return "";
            }
        }

        public static int GetPropertyId(this ActionItem actionItem)
        {
            int propId = 0;

            // Falls back to 0 when Details is not this dictionary type, the key is missing or the
            // text does not parse as an int.
            if(actionItem.Details is Dictionary<string, object> details && 
                details.TryGetValue("PropertyId", out var propIdObj) && 
                Int32.TryParse(propIdObj.ToString(), out int propIdInt))
            {
                propId = propIdInt;
            }

            return propId;
        }

        public static string GetPerEndDt(this ActionItem actionItem)
        {
            var perEndDt = "";

            if (actionItem.Details is Dictionary<string, object> details &&
                details.TryGetValue("PerEndDt", out var perEndDtObj))
            {
                perEndDt = perEndDtObj.ToString();
            }

            return perEndDt;
        }

        public static void SetPrebillingAttributes(this ActionItem actionItem)
        {
            actionItem.SetPropertyAttributes();
            actionItem.Description = actionItem.GetDetail("Bill Month").Trim();
        }

        public static void SetUtilityAttributes(this ActionItem actionItem)
        {
            actionItem.SetPropertyAttributes();
            actionItem.Description = $"{actionItem.GetDetail("ServiceType").Trim()} - {actionItem.GetDetail("AlertType").Trim()}";
        }

        public static void ChangeActTypeStr(this ActionItem actionItem)
        {
            actionItem.ActionTypeStr = actionItem.ActionType.ToString().AddSpacesToCamelCase();
        }

        private static void SetPropertyAttributes(this ActionItem actionItem)
        {
            actionItem.Property = actionItem.GetDetail("Property");
            // Shows the name with its id in parentheses, e.g. Property "X" with PropertyId 12
            // gives "X (12)"; an unreadable id shows as 0.
            actionItem.PropertyStr = $"{actionItem.Property} ({actionItem.GetPropertyId()})";
        }

        private static string GetDetail(this ActionItem actionItem, string key)
        {
            var value = "";

            if (actionItem.Details is Dictionary<string, object> details &&
                details.TryGetValue(key, out var valueObj) && valueObj != null)
            {
                value = valueObj.ToString();
            }

            return value;
        }

    }
}
