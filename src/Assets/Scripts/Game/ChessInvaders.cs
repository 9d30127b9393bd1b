using System.Collections.Generic;
using UnityEngine;

namespace ChessInvaders {
	//Only the board the pieces read: the ChessInvaders game state itself is not in the code.
	public static class ChessInvaders {
		public static Dictionary<string, Sprite> art = new Dictionary<string, Sprite>();
		public static List<Piece> pieces = new List<Piece>();
		public static HashSet<Vect2i> danger_spaces = new HashSet<Vect2i>();

		public static Piece pieceAt(Vect2i loc) {
			foreach (var piece in pieces) {
				if (piece.location == loc) return piece;
			}
			return null;
		}

		//centre of a board square in screen pixels, 64 px squares, row 0 at the top
		public static Vect2f toGridPos(int x, int y) {
			return new Vect2f((x - 3.5f) * 64, (3.5f - y) * 64);
		}
	}
}
