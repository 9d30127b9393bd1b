/*
 * A static entity that shows a message when the Player touches it.
 */
namespace TXTWorld
{
    public class Clerk : TXTEntity
    {
        public Clerk(Vect2i location, Room room, int chr, int fgc, int bgc)
            : base(location, room, chr, fgc, bgc)
        {
        }

        public override void touchedBy(TXTEntity e)
        {
            Player player = e as Player;

            if (player != null)
            {
                this.room.txt.setMessage("The clerk is asleep.", false);
            }
        }

        public override void renderTo(GridRenderer gr)
        {
            // It is drawn one row above its logical cell, and y is restored right after, so
            // location itself never changes.
            this.location.y--;
            base.renderTo(gr);
            this.location.y++;
        }
    }
}
