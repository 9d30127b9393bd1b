namespace TXTWorld
{
    public class EnemyBlocker : TXTEntity
    {
        public EnemyBlocker(Vect2i location, Room room, int chr, int fgc, int bgc)
            : base(location, room, 0, fgc, bgc)
        {
            this.layer = -2;
        }

        /// <summary>
        /// This is an invisible wall for Enemy entities only. The player and everything else pass
        /// through.
        /// </summary>
        public override bool blocks(TXTEntity e)
        {
            return e is Enemy;
        }
    }
}
