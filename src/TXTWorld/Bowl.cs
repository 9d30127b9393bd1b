/*
 * When the Player touches it, it shows a fixed message and adds a tip through Conductor.tips;
 * touches by any other entity do nothing.
 */
namespace TXTWorld
{
    public class Bowl : TXTEntity
    {
        public Bowl(Vect2i location, Room room, int chr, int fgc, int bgc)
            : base(location, room, chr, fgc, bgc)
        {
        }

        public override void touchedBy(TXTEntity e)
        {
            Player player = e as Player;

            if (player != null)
            {
                this.room.txt.setMessage("It's a bowl full of wicker balls.", false);
                Conductor.tips.addTip("My wife loves these wicker balls. We've got a room full of them at home.", 5f, false, "happy");
            }
        }
    }
}
