/*
 * Static font sizes from 12 for Caption to 68 for Display; these are writable fields, so any
 * assignment changes the value for every later reader.
 */
namespace Cydevex.JukeDoX
{
    public static class FontSize
    {
        public static double Caption = 12d;
        public static double Body = 14d;
        public static double BodyStrong = 14d;
        public static double BodyLarge = 18d;
        public static double Subtitle = 20d;
        public static double Title = 28d;
        public static double TitleLarge = 40d;
        public static double Display = 68d;
    }
}
