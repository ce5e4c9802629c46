// Stand-in for the Badge plugin (Plugin.Badge): the number on the app's launcher icon, kept for
// the phone's screen to show.
namespace Plugin.Badge
{
    public class CrossBadge
    {
        public static CrossBadge Current { get; } = new CrossBadge();

        public int Number { get; private set; }

        public void SetBadge(int badgeNumber)
        {
            Number = badgeNumber;
        }

        public void ClearBadge()
        {
            Number = 0;
        }
    }
}
