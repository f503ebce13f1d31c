/*
 * The platform's dialer.
 */
namespace ActionCenter.Services
{
    public interface IPhoneService
    {
        void Call(string number);
    }
}
