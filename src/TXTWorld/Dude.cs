/*
 * An NPC that blocks the way until the Player touches it while holding a sword. It then steps
 * aside over a few ticks and hands over a Word on the next touch. state moves from BLOCKING to
 * SPEAKING, MOVING, READY_TO_GIVE and DONE. touchedBy drives the first and last changes, and tick
 * drives SPEAKING and MOVING. A sword hit removes it in any state.
 */
namespace TXTWorld
{
    public class Dude : TXTEntity
    {
        private const int BLOCKING = 0;
        private const int SPEAKING = 1;
        private const int MOVING = 2;
        private const int READY_TO_GIVE = 3;
        private const int DONE = 4;

        private int state = BLOCKING;

        private int timeout = 0;

        /// <summary>
        /// Ticks left before speakSound may play again; tick lowers it by one every tick.
        /// </summary>
        private int last_speech = 0;

        public Dude(Vect2i location, Room room, int chr, int fgc, int bgc)
            : base(location, room, chr, fgc, bgc)
        {
        }

        public void speakSound()
        {
            if (this.last_speech > 0) return;

            if (PermaState.used_second_door) room.txt.sounds.play("speak IRL");
            else room.txt.sounds.play("speak");

            // After a sound the next one must wait 9 ticks, so repeated bumps do not stack speech
            // sounds.
            this.last_speech = 9;
        }

        public override void touchedBy(TXTEntity e)
        {
            Player player = e as Player;

            if (player == null) return;

            // Set on every Player touch, whatever the state.
            player.eat_bump = true;

            if (this.state == DONE)
            {
                if (this.room.findEntity<Word>() != null)
                {
                    this.room.txt.setMessage("\"I found this thing for you!\"", false);
                }
                else
                {
                    this.room.txt.setMessage("\"Carry on!\"", false);
                }

                this.speakSound();
            }

            // This is checked after the DONE branch, so switching to DONE here does not also print
            // the DONE message on the same touch.
            if (this.state == READY_TO_GIVE)
            {
                this.room.txt.setMessage("\"Oh, I found this thing for you!\"", false);

                Vect2i offset = new Vect2i(0, 1);

                // When the Player stands in the Dude's column, the Word goes to the left of the
                // Dude instead of below it.
                if (player.location.x == this.location.x)
                {
                    offset = new Vect2i(-1, 0);
                }

                this.room.addEntity(new Word(this.location + offset, this.room, 24, 14, 0, 0));

                this.state = DONE;

                this.speakSound();
            }

            if (this.state == BLOCKING)
            {
                this.speakSound();

                // snake_mode and stealth_mode each keep it blocking, whether or not the Player has
                // a sword.
                if (this.room.txt.snake_mode)
                {
                    this.room.txt.setMessage("\"I can't let you past... or you, or you... Come back!\"", false);
                }
                else if (this.room.txt.stealth_mode)
                {
                    this.room.txt.setMessage("\"You think those guys have swords? I'm afraid to ask.\"", false);
                }
                else if (!player.has_sword)
                {
                    this.room.txt.setMessage("\"It's too dangerous to let you past without a sword!\"", false);

                    Conductor.tips.addTip("Hm, maybe you should come back after you get a sword.", 5f, false, "thinking");
                }
                else
                {
                    this.state = SPEAKING;
                    this.room.txt.setMessage("\"Your equipment suffices, adventurer!\"", false);
                    // It stays in SPEAKING for 18 ticks before tick switches it to MOVING.
                    this.timeout = 9 * 2;
                }
            }
        }

        public override void tick()
        {
            this.last_speech--;

            switch (this.state)
            {
                case SPEAKING:
                    if ((--this.timeout) <= 0) this.state = MOVING;
                    break;

                case MOVING:
                    Player player = this.room.findEntity<Player>();

                    // If the Player or the sword tip (location + sword_offset) is on the cell just
                    // above the Dude, it steps down instead of up, so it does not move into them.
                    if (player.location == this.location + new Vect2i(0, -1) || player.location + player.sword_offset == this.location + new Vect2i(0, -1))
                    {
                        this.moveBy(new Vect2i(0, 1), false);
                    }
                    else
                    {
                        this.moveBy(new Vect2i(0, -1), false);
                    }

                    this.room.txt.setMessage("\"I'll just get out of your way.\"", false);

                    // The single step aside and the message both happen in one tick; after that it
                    // waits for the next touch to give the Word.
                    this.state = READY_TO_GIVE;                    

                    break;
            }
        }

        public override void sword(TXTEntity e)
        {
            this.remove = true;

            if (PermaState.used_second_door) room.txt.sounds.play("die IRL " + InputHandler.rand(1, 5));
            else room.txt.sounds.play("smiledie");
            
            Conductor.tips.addTip("It's cool, he probably deserved it.", 5f, true, "pout_r");
        }
    }
}
