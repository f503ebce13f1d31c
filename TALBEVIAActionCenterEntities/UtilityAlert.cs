/*
 * Flattens one alert action item into typed properties. The constructor reads every value from the
 * item's Details by a fixed key. Text entries are cast to string, and numeric entries are
 * converted to decimal through their text form. The prior-period charge variance is computed on
 * each read instead of being stored. A wrongly typed entry, or a null in a trimmed or numeric
 * entry, stops construction with an exception, so an instance is either fully filled or not
 * created.
 */
using System;

namespace TALBEVIA.ActionCenter.Entities
{
    public class UtilityAlert
    {
        public string UtilityAlertDailyId { get; set; }
        public string PortfolioId { get; set; }
        public string SupplierId { get; set; }
        public string Portfolio { get; set; }
        public string Property { get; set; }
        public string AccountNumber { get; set; }
        public string URL { get; set; }
        public string ServiceType { get; set; }
        public string UOM { get; set; }
        public string AlertType { get; set; }
        public string AlertDescription { get; set; }
        public string PriorPeriodAlert { get; set; }
        public string ProcessDate { get; set; }
        public string ServiceFrom { get; set; }
        public string ServiceTo { get; set; }
        public decimal CurrentCharges { get; set; }
        public decimal LastBillCurrentCharges { get; set; }
        public decimal PriorYearCurrentCharges { get; set; }
        /// <summary>
        /// Read as given from Details, unlike CurrentChargesVarPriorPer, which is derived.
        /// </summary>
        public decimal CurrentChargesVarYOY { get; set; }
        /// <summary>
        /// Derived on every read, so it follows later changes to either charge: a current charge of
        /// 120.50 against a last bill of 100.00 gives 20.50, and a drop gives a negative value.
        /// </summary>
        public decimal CurrentChargesVarPriorPer
        {
            get { return CurrentCharges - LastBillCurrentCharges; }
        }
        public string DailyConsumption { get; set; }
        public string LastBillDailyConsumption { get; set; }
        public decimal ConsumptionPercentVarPriorPeriod { get; set; }
        public string PriorYearDailyConsumption { get; set; }
        public decimal ConsumptionPercentVarYOY { get; set; }
        public string Exception { get; set; }
        public string Status { get; set; }
        public string CaseId { get; set; }
        public string AlertsAccess { get; set; }
        public string Action { get; set; }
        public string DateCreated { get; set; }
        public string TaskDate { get; set; }
        public string TaskId { get; set; }
        public string TaskDescription { get; set; }
        public string TaskModifiedBy { get; set; }
        public string TaskStatus { get; set; }
        public string TaskEnd { get; set; }
        public string TicketNumber { get; set; }
        public string ActivityType3 { get; set; }

        public UtilityAlert(ActionItem actionItem)
        {
            // Rejects a null item up front, so the caller gets an argument error naming actionItem
            // rather than a null dereference on the first Details read.
            if (actionItem == null)
                throw new ArgumentNullException("actionItem");

            // Each explicit string cast accepts a string or null and throws InvalidCastException
            // for a value of any other type.
            UtilityAlertDailyId = (string)actionItem.Details["UtilityAlertDailyId"];
            PortfolioId = (string)actionItem.Details["PortfolioId"];
            SupplierId = (string)actionItem.Details["SupplierId"];
            Portfolio = (string)actionItem.Details["Portfolio"];
            Property = (string)actionItem.Details["Property"];
            AccountNumber = (string)actionItem.Details["AccountNumber"];
            URL = (string)actionItem.Details["URL"];
            // ServiceType and UOM are trimmed of surrounding whitespace, so " kWh " becomes "kWh".
            // These two entries must not be null, since Trim is called on them.
            ServiceType = ((string)actionItem.Details["ServiceType"]).Trim();
            UOM = ((string)actionItem.Details["UOM"]).Trim();
            AlertType = (string)actionItem.Details["AlertType"];
            AlertDescription = (string)actionItem.Details["AlertDescription"];
            PriorPeriodAlert = (string)actionItem.Details["PriorPeriodAlert"];
            ProcessDate = (string)actionItem.Details["ProcessDate"];
            ServiceFrom = (string)actionItem.Details["ServiceFrom"];
            ServiceTo = (string)actionItem.Details["ServiceTo"];
            // Numeric entries go through ToString and then Convert.ToDecimal with the current
            // culture, so a value of 1234.5 becomes 1234.5m. A null entry, or text that does not
            // parse as a number, throws.
            CurrentCharges = Convert.ToDecimal(actionItem.Details["CurrentCharges"].ToString());
            LastBillCurrentCharges = Convert.ToDecimal(actionItem.Details["LastBillCurrentCharges"].ToString());
            PriorYearCurrentCharges = Convert.ToDecimal(actionItem.Details["PriorYearCurrentCharges"].ToString());
            CurrentChargesVarYOY = Convert.ToDecimal(actionItem.Details["CurrentChargesVarYOY"].ToString());
            DailyConsumption = (string)actionItem.Details["DailyConsumption"];
            LastBillDailyConsumption = (string)actionItem.Details["LastBillDailyConsumption"];
            // Stored as given from Details; no percentage is computed here.
            ConsumptionPercentVarPriorPeriod = Convert.ToDecimal(actionItem.Details["ConsumptionPercentVarPriorPeriod"].ToString());
            PriorYearDailyConsumption = (string)actionItem.Details["PriorYearDailyConsumption"];
            ConsumptionPercentVarYOY = Convert.ToDecimal(actionItem.Details["ConsumptionPercentVarYOY"].ToString());
            Exception = (string)actionItem.Details["Exception"];
            Status = (string)actionItem.Details["Status"];
            CaseId = (string)actionItem.Details["CaseId"];
            AlertsAccess = (string)actionItem.Details["AlertsAccess"];
            Action = (string)actionItem.Details["Action"];
            DateCreated = (string)actionItem.Details["DateCreated"];
            TaskDate = (string)actionItem.Details["TaskDate"];
            TaskId = (string)actionItem.Details["TaskId"];
            TaskDescription = (string)actionItem.Details["TaskDescription"];
            TaskModifiedBy = (string)actionItem.Details["TaskModifiedBy"];
            TaskStatus = (string)actionItem.Details["TaskStatus"];
            TaskEnd = (string)actionItem.Details["TaskEnd"];
            TicketNumber = (string)actionItem.Details["TicketNumber"];
            ActivityType3 = (string)actionItem.Details["ActivityType3"];
        }
    }
}
