/*
 * Gives out a Key or a Word when the Player touches it, placed on the cell on the far side from
 * the Player. For example, a keygen at (10,5) touched from (9,5) drops the item at (11,5). fgc 12
 * only shows a refusal. fgc 14 gives a Word with chr 12, and any other colour gives a Key of that
 * colour. Nothing new appears while a matching item already exists in the room.
 */
namespace TXTWorld
{
    public class Keygen : TXTEntity
    {
        public Keygen(Vect2i location, Room room, int chr, int fgc, int bgc)
            : base(location, room, chr, fgc, bgc)
        {
        }

        public override void touchedBy(TXTEntity e)
        {
            Player player = e as Player;
            if (player == null) return;

            if (this.fgc == 12)
            {
                this.room.txt.setMessage("Orange key unavailable at this time.", false);
                return;
            }

            this.room.txt.setMessage("Enjoy your meal!", false);

            player.eat_bump = true;

            if (PermaState.used_second_door) room.txt.sounds.play("die IRL " + InputHandler.rand(1, 5));
            else room.txt.sounds.play("die");
            
            // For the Word, only an existing Word with chr 12 counts as a match; for a Key, only
            // one with the same fgc counts.
            if (this.fgc == 14)
            {
                foreach (Word w in this.room.findEntities<Word>())
                {
                    if (w.chr == 12)
                    {
                        return;
                    }
                }

                this.room.addEntity(new Word(this.location - (player.location - this.location), this.room, 12, this.fgc, 0, 0));
            }
            else
            {
                foreach (Key k in this.room.findEntities<Key>())
                {
                    if (k.fgc == this.fgc)
                    {
                        return;
                    }
                }

                this.room.addEntity(new Key(this.location - (player.location - this.location), this.room, 12, this.fgc, 0));
            }
        }
    }
}
