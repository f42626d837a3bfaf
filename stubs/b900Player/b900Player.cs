// Stands in for the vendor's b900Player library: the native HH5PLAYER player the SDK drives by its
// player id. Here nothing renders; frames handed to it are dropped.
using System.Threading;
using Peldatro.Player;

namespace b900Player
{
    public class b900Player : BasePlayer
    {
        private static int lastPlayerID;

        public b900Player()
        {
            PlayerID = Interlocked.Increment(ref lastPlayerID);
        }

        public int PlayerID { get; private set; }

        public override bool Visible { get; set; }

        public override void PlayFrame(object frameData)
        {
        }
    }
}
