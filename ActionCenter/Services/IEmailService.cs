/*
 * The platform's mail composer: whether it can send, and opening a draft for the user.
 */
namespace ActionCenter.Services
{
    public interface IEmailService
    {
        bool CanSend { get; }

        void ShowDraft(string subject, string body, bool html = false, string to = null);
    }
}
