using System;
using System.Collections.Generic;
using UnityEngine;

namespace ChessInvaders {
	//a chess piece on the 8x8 board: row 0 is the computer's side, row 7 the player's
	public abstract class Piece {
		public string name;
		public Sprite sprite;
		public bool isComputer;
		public int anim_cycle;
		public int points;
		public Vect2i location, anim_start, anim_end;
		public float anim_time, anim_pos;
		public int move_timeout, move_timeout_max;
		public bool moved, castling_rook, ghost;

		public Piece(string name, Vect2i loc, bool isComputer, bool spawning) {
			this.name = name;
			this.isComputer = isComputer;
			location = anim_start = anim_end = loc;
			getPoints();
			if (spawning) setSpawningSprite();
			else setSprite();
		}

		public abstract void setSprite();
		public virtual void setSpawningSprite() {
			setSprite();
		}

		public virtual void getPoints() {}

		//slides from the old square to the new one
		public virtual void moveTo(Vect2i new_loc) {
			move_timeout = move_timeout_max;
			moved = true;
			anim_start = location;
			location = new_loc;
			anim_end = location;
			anim_pos = 0;
		}

		//on the board and not onto a piece of its own side (a ghost doesn't count)
		public virtual bool canMoveTo(Vect2i dest) {
			if (dest.x < 0 || dest.x > 7 || dest.y < 0 || dest.y > 7) return false;
			var piece = ChessInvaders.pieceAt(dest);
			if (piece != null && !piece.ghost && piece.isComputer == isComputer) return false;
			return true;
		}

		public abstract bool canReinforce(Vect2i dest);

		public virtual List<Vect2i> findAvailableMoves(bool capture_only = false) {
			var list = new List<Vect2i>();
			for (int x=0;x<8; x++) {
				for (int y=0;y<8; y++) {
					var dest = new Vect2i(x, y);
					if (!canMoveTo(dest)) continue;
					if (capture_only && ChessInvaders.pieceAt(dest) == null) continue;
					list.Add(dest);
				}
			}
			return list;
		}
	}
}
