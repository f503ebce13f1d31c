/*
 * Holds a property's service contacts: its property services representative and account manager.
 */
namespace TALBEVIA.ActionCenter.Entities
{
    public class PropertyDetail
    {
        public string PropSvcRep { get; set; }
        public string AcctManager { get; set; }
        public string PsrFirstName { get; set; }
        public string PsrPhone { get; set; }
        public string PsrEmail { get; set; }
        public string AmFirstName { get; set; }
        public string AcctMgrPhone { get; set; }
        public string AcctMgrEmail { get; set; }
    }
}
