/*
 * Prints a message when touched. When hit by the sword it writes rubble into the room grid and
 * drops a Gem or a Word below itself.
 */
namespace TXTWorld
{
    public class Plant : TXTEntity
    {
        public Plant(Vect2i location, Room room, int chr, int fgc, int bgc)
            : base(location, room, chr, fgc, bgc)
        {
        }

        public override void touchedBy(TXTEntity e)
        {
            if (e is Player)
            {
                this.room.txt.setMessage("It's a plant.", false);
            }
        }

        public override void sword(TXTEntity player)
        {
            this.room.txt.setMessage("You knock over the plant!", false);

            if (PermaState.used_second_door) room.txt.sounds.play("crash IRL");
            else room.txt.sounds.play("crash");

            this.remove = true;

            // Writes glyph 177 in the plant's colour with background 0 into layers 0, 1 and 2 of
            // its own cell and of the cell below.
            this.room.definition[this.location.x, this.location.y, 0] = 177;
            this.room.definition[this.location.x, this.location.y, 1] = (byte)this.fgc;
            this.room.definition[this.location.x, this.location.y, 2] = 0;

            this.room.definition[this.location.x, this.location.y + 1, 0] = 177;
            this.room.definition[this.location.x, this.location.y + 1, 1] = (byte)this.fgc;
            this.room.definition[this.location.x, this.location.y + 1, 2] = 0;

            // If more than one Plant is found, a Gem drops one cell below; otherwise a Word with
            // chr 157 drops there.
            if (this.room.findEntities<Plant>().Count > 1)
            {
                this.room.addEntity(new Gem(this.location + new Vect2i(0, 1), this.room, 4, 12, 0));
            }
            else
            {
                this.room.addEntity(new Word(this.location + new Vect2i(0, 1), this.room, 157, 14, 0, 0));
            }
        }
    }
}
