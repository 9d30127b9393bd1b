/*
 * Spawns a Bomb, Gorilla or Lion next to itself on a fixed timer. The kind is chosen by the colour
 * passed as fgc, which is moved into type before fgc is replaced by a display colour. Each tick
 * takes 20 from gen_timeout, so starting from 300 a spawn attempt happens every 15 ticks, and the
 * glyph changes in stages as the timer runs down. Spawned Gorillas and Lions keep a reference back
 * through generator. The spawn cap counts Enemy entities linked this way, and sword removes linked
 * Gorillas and Lions along with the generator. Bomb generators (type 4) skip the cap and ignore
 * the sword.
 */
namespace TXTWorld
{
    public class Generator : TXTEntity
    {
        /// <summary>
        /// Spawn kind: 4 is a bomb, 5 a gorilla, 10 a lion; other values spawn nothing.
        /// </summary>
        public int type = 0;
        public int gen_timeout = 300;

        public Generator(Vect2i location, Room room, int chr, int fgc, int bgc)
            : base(location, room, chr, fgc, bgc)
        {
            this.type = this.fgc;
            this.fgc = 15;

            if (this.type == 4)
                this.fgc = 12;

            this.frames_per_tick = 20;

            this.is_edible = true;
        }

        public override void sword(TXTEntity p)
        {
            if (this.type == 4) return;

            // A destroyed generator is flagged for removal and adds 3 to the attacking Player's
            // score.
            this.remove = true;

            (p as Player).score += 3;

            if (PermaState.used_second_door) room.txt.sounds.play("crumble IRL");
            else room.txt.sounds.play("lastgen");

            // Linked creatures of the matching kind are removed together with their generator.
            if (this.type == 5)
            {
                foreach (Gorilla g in this.room.findEntities<Gorilla>())
                {
                    if (g.generator == this)
                    {
                        g.remove = true;
                    }
                }
            }

            if (this.type == 10)
            {
                foreach (Lion l in this.room.findEntities<Lion>())
                {
                    if (l.generator == this)
                    {
                        l.remove = true;
                    }
                }
            }
        }

        public override void tick()
        {
            base.tick();

            this.gen_timeout -= 20;

            if (this.gen_timeout <= 0)
            {
                this.gen_timeout = 300;

                Vect2i spawn_loc;
                int gloc_timeout = 10;
                // Tries up to 10 random north, south, east or west neighbours. A cell is free when
                // no entity is on it and solidAt reports it as not solid. gloc_timeout stays above
                // 0 only when the loop broke on a free cell; a failed tenth try leaves it at 0.
                do
                {
                    spawn_loc = this.location + Vect2i.randNSEW();

                    bool occupied = this.room.entitiesAt(spawn_loc).Count > 0;
                    if (!occupied && !this.room.solidAt(spawn_loc, false, true, false))
                    {
                        break;
                    }

                    gloc_timeout--;
                } while (gloc_timeout > 0);

                // The spawn sound plays every cycle, even when no cell was free or the cap blocks
                // the spawn.
                if (this.type == 4)
                {
                    if (PermaState.used_second_door) room.txt.sounds.play("genbomb IRL");
                    else room.txt.sounds.play("genbomb");
                }
                else
                {
                    if (PermaState.used_second_door) room.txt.sounds.play("generate IRL " + InputHandler.rand(1, 4));
                    else room.txt.sounds.play("generate");
                }

                int enemy_count = 0;
                foreach(Enemy e in this.room.findEntities<Enemy>())
                {
                    if (e.generator == this)
                    {
                        enemy_count += 1;
                    }
                }

                // More than 3 linked enemies blocks spawning, so at most 4 exist per generator.
                bool max = enemy_count > 3;

                if (this.type == 4)
                    max = false;

                if (gloc_timeout > 0 && !max)
                {
                    switch (this.type)
                    {
                        case 4:
                            Bomb b = new Bomb(spawn_loc, this.room, 11, this.type, 0);
                            this.room.addEntity(b);
                            break;

                        case 5:
                            Gorilla g = new Gorilla(spawn_loc, this.room, 5, this.type, 0, false);
                            g.generator = this;
                            this.room.addEntity(g);
                            break;

                        case 10:
                            Lion l = new Lion(spawn_loc, this.room, 234, 12, 0);
                            l.generator = this;
                            this.room.addEntity(l);
                            break;

                        default:
                            break;
                    }
                }
            }

            if (this.type == 4)
            {
                // The bomb generator's glyph advances every 60 units, which is every 3 ticks: 280
                // and 260 show 45, 240 through 200 show 192, and so on.
                if (this.gen_timeout > 240) { this.chr = 45; }
                else if (this.gen_timeout > 180) { this.chr = 192; }
                else if (this.gen_timeout > 120) { this.chr = 193; }
                else if (this.gen_timeout > 60) { this.chr = 197; }
                else if (this.gen_timeout > 0) { this.chr = 206; }
            }
            else
            {
                // At 50 or below, the glyph becomes the creature for types 10 and 5. The reset to
                // 300 happens before this point, so each new cycle starts on glyph 250.
                if (this.gen_timeout > 250) { this.chr = 250; }
                else if (this.gen_timeout > 200) { this.chr = 249; }
                else if (this.gen_timeout > 150) { this.chr = 248; }
                else if (this.gen_timeout > 100) { this.chr = 111; }
                else if (this.gen_timeout > 50) { this.chr = 79; }
                else if (this.type == 10) { this.chr = 234; }
                else if (this.type == 5) { this.chr = 5; }
            }
        }
    }
}
