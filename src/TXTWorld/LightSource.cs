namespace TXTWorld {
	// A thing that lights the cells within light_radius of it when its room is dark.
	public class LightSource : TXTEntity {
		public float light_radius;

		public LightSource(Vect2i location, Room room, int chr, int fgc, int bgc) : base(location, room, chr, fgc, bgc) {
		}
	}
}
