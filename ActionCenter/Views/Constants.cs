/*
 * Shared text sizes for views and the length limit for utility alert notes.
 */
namespace ActionCenter.Views
{
    public static class Constants
    {
        public const double SUB_PAGE_TITLE_FONT_SIZE = 20;
        public const double ACCENT_FONT_SIZE = 16;
        public const int UTILITY_ALERT_NOTE_MAX_LENGTH = 255;
    }
}
