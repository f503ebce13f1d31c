/*
 * Takes a snapshot of the stored badge count when it is created and hands it to the platform's
 * ILocalNotifier. A positive count shows a badge notification stamped with the current time. Zero
 * or a negative count cancels notification 0.
 */
using ActionCenter.Services;
using Xamarin.Forms;

namespace ActionCenter.Models
{
    public class BadgeNotification
    {
        public int BadgeValue { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="BadgeNotification"/> class.
        /// </summary>
        public BadgeNotification()
        {
            // Read only once, so a later change to Settings.BadgeNumber needs a new instance from
            // Create.
            BadgeValue = ActionCenter.Helpers.Settings.BadgeNumber;
        }

        /// <summary>
        /// Creates instance.
        /// </summary>
        /// <returns></returns>
        public static BadgeNotification Create()
        {
            return new BadgeNotification();
        }

        /// <summary>
        /// Notifies the user of the number of actions still needed to be taken
        /// </summary>
        public void Notify()
        {
            ILocalNotifier notifier = DependencyService.Get<ILocalNotifier>();
            // Does nothing when no platform registered an ILocalNotifier.
            if (notifier == null)
                return;

            if (BadgeValue > 0)
            {
                notifier.MakeBadgeNotification(BadgeValue, System.DateTime.Now);
            }
            else
            {
                notifier.Cancel(0);
            }
        }
    }
}
