/*
 * Wrapper for the serializer; its list property is read from and written to the data-contract
 * member named ActionsList.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TALBEVIA.ActionCenter.Entities.ServerToClientEntities
{
    [DataContract]
    public class ActionResponse
    {
        [DataMember(Name = "ActionsList")]
        public List<ActionItem> ActionItemsList { get; set; }
    }
}
