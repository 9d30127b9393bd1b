/*
 * A trigger tile with its glyph forced to 0 and layer -1 that never blocks. Its fgc decides what
 * happens when the Player steps on it. 15 enters transmission mode and opens the Frog console; 8
 * leaves that mode and closes the console. 1 clears the room's key_gen flag and stops music; 2
 * sets it and starts music.
 */
namespace TXTWorld
{
    public class Toggler : TXTEntity
    {
        public Toggler(Vect2i location, Room room, int chr, int fgc, int bgc)
            : base(location, room, 0, fgc, bgc)
        {
            this.layer = -1;
        }

        public override bool blocks(TXTEntity e)
        {
            return false;
        }

        public override void touchedBy(TXTEntity e)
        {
            Player player = e as Player;
            if (player != null)
            {
                Frog frog = this.room.findEntity<Frog>();

                if (this.fgc == 15)
                {
                    player.transmission_mode = true;
                    
                    // The second solid offset is cleared only when the list has one.
                    if (player.solid_offsets.Count > 1) player.solid_offsets[1] = Vect2i.zero;

                    // Sets the target to the full console size; Frog.tick then opens the panel one
                    // row at a time.
                    frog.console_size_dest = Frog.console_size;

                    player.fruit_known = true;
                }
                else if (this.fgc == 8)
                {
                    player.transmission_mode = false;
                    player.rotateSword(0, false);

                    // -1 lets the panel shrink past 0 until renderTo stops drawing it.
                    frog.console_size_dest = -1;

                    // Throws away any partly entered words.
                    frog.input = frog.prompt;
                }

                if (this.fgc == 1)
                {
                    this.room.key_gen = false;

                    // Music changes are skipped in gauntlet_mode.
                    if (!this.room.txt.gauntlet_mode) MusicHandler.stopAll(1f);
                }

                if (this.fgc == 2)
                {
                    // The guard means music starts only when key_gen was off, so repeated touches
                    // do not restart it.
                    if (!this.room.key_gen)
                    {
                        this.room.key_gen = true;
                        if (!this.room.txt.gauntlet_mode) MusicHandler.play("TXTWorld/My Eleventh Year", 0.5f, true, true);
                    }
                }
            }
        }
    }
}
