/*
 * A pushable block that counts down once the Player touches it and then explodes. The explosion
 * writes 255 into layer 4 of room.definition over a 9x9 square around the bomb. tick also
 * detonates the bomb at once when layer 4 of its own cell holds more than 50. So one explosion
 * sets off any other bomb inside that square on that bomb's next tick.
 */
namespace TXTWorld
{
    public class Bomb : TXTEntity
    {
        public int countdown = 0;

        public Bomb(Vect2i location, Room room, int chr, int fgc, int bgc)
            : base(location, room, chr, fgc, bgc)
        {
            this.is_pushable = true;
            this.frames_per_tick = 4;
        }

        public override void touchedBy(TXTEntity e)
        {
            if (e is Player && this.countdown == 0)
            {
                // The countdown starts only when the bomb is idle, so touching a bomb that is
                // already ticking does not reset it.
                this.countdown = 90;
            }
        }

        public override bool blocks(TXTEntity e)
        {
            return true;
        }

        public void explode()
        {
            this.remove = true;

            if (PermaState.used_second_door) room.txt.sounds.play("bomb IRL");
            else room.txt.sounds.play("bomb");
            
            for (int x = this.location.x - 4; x <= this.location.x + 4; x++)
            {
                for (int y = this.location.y - 4; y <= this.location.y + 4; y++)
                {
                    // Cells with x outside 0..58 or y outside 0..21 are skipped, so a bomb near an
                    // edge marks a clipped square.
                    if (x < 0 || x >= 59 || y < 0 || y >= 22) continue;

                    this.room.definition[x, y, 4] = 255;
                }
            }
        }

        public override void tick()
        {
            if (this.room.definition[this.location.x, this.location.y, 4] > 50) /// Explodes if a sword passes through it.
            {
                this.explode();
                return;
            }

            if (this.countdown == 0) return;

            this.countdown--;

            if (countdown == 0)
            {
                this.explode();
            }
            else
            {
                // The sounds alternate every 10 ticks: countdown 80, 60, 40 and 20 play tick, and
                // 70, 50, 30 and 10 play tock.
                if (this.countdown % 20 == 0)
                {
                    if (PermaState.used_second_door) room.txt.sounds.play("tick IRL");
                    else room.txt.sounds.play("tick");
                }
                else if (this.countdown % 20 == 10)
                {
                    if (PermaState.used_second_door) room.txt.sounds.play("tock IRL");
                    else room.txt.sounds.play("tock");
                }
            }

            // 49 is ASCII '1', so the glyph shows the tens digit plus one: countdown 89 gives 57
            // ('9') and countdown 5 gives 49 ('1').
            this.chr = 49 + this.countdown / 10;
        }
    }
}
