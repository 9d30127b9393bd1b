/*
 * Defines two special pieces. King keeps to one-square steps that avoid danger_spaces and adds
 * castling along row 7; when moveTo castles, it also moves and animates the matching rook. Secret
 * is a frog that never captures or reinforces. It only jumps exactly two squares along at least
 * one axis onto an empty cell of the 8x8 board.
 */
using System;
using System.Collections.Generic;

namespace ChessInvaders {
	public class King : Piece {
		public King(Vect2i loc, bool isComputer, bool spawning = true) : base("King", loc, isComputer, spawning) {}
		public override void setSprite() {
			sprite = ChessInvaders.art["pieces/" + (isComputer ? "wk": "bk")];
		}
		public override void setSpawningSprite() {
			sprite = ChessInvaders.art["pieces/spawns/" + (isComputer ? "wk": "bk") + anim_cycle];
		}
		
		public override void getPoints() {
			points = 999;
		}
		
		public override void moveTo(Vect2i new_loc) {
			// Castling is recognised only from (3,7). Going to (1,7) moves the rook at (0,7) to
			// (2,7), and going to (5,7) moves the rook at (7,7) to (4,7).
			if (location == new Vect2i(3, 7)) {
				if (new_loc == new Vect2i(1, 7)) {
					base.moveTo(new_loc);
					
					var rook = ChessInvaders.pieceAt(new Vect2i(0, 7));
					rook.move_timeout = rook.move_timeout_max;
					rook.moved = true;
					// The rook reuses the king's anim_time and restarts its animation from its old
					// cell, so both animations run over the same span.
					rook.anim_time = anim_time;
					rook.anim_start = rook.location;
					rook.location = new Vect2i(2, 7);
					rook.anim_end =   rook.location;
					rook.anim_pos = 0;
					rook.castling_rook = true;
					return;
				} else if (new_loc == new Vect2i(5, 7)) {
					base.moveTo(new_loc);
					
					var rook = ChessInvaders.pieceAt(new Vect2i(7, 7));
					rook.move_timeout = rook.move_timeout_max;
					rook.moved = true;
					rook.anim_time = anim_time;
					rook.anim_start = rook.location;
					rook.location = new Vect2i(4, 7);
					rook.anim_end =   rook.location;
					rook.anim_pos = 0;
					rook.castling_rook = true;
					return;
				}
			}
			base.moveTo(new_loc);
		}
		
		public override bool canMoveTo(Vect2i dest) {
			if (ChessInvaders.danger_spaces.Contains(dest)) return false;
			
			// Castling needs an unmoved king and rook, empty squares between them, and neither the
			// king's cell nor the cell it passes through in danger_spaces. The destination itself
			// is already excluded above.
			if (!moved) {
				if (dest == new Vect2i(1, 7) && 
					ChessInvaders.pieceAt(new Vect2i(1, 7)) == null &&
					ChessInvaders.pieceAt(new Vect2i(2, 7)) == null &&
					ChessInvaders.pieceAt(new Vect2i(0, 7)) != null && 
					!ChessInvaders.pieceAt(new Vect2i(0, 7)).moved) {
					if (ChessInvaders.danger_spaces.Contains(new Vect2i(3, 7))) return false;
					if (ChessInvaders.danger_spaces.Contains(new Vect2i(2, 7))) return false;
					return base.canMoveTo(dest);
				}
				
				if (dest == new Vect2i(5, 7) && 
					ChessInvaders.pieceAt(new Vect2i(4, 7)) == null && 
					ChessInvaders.pieceAt(new Vect2i(5, 7)) == null && 
					ChessInvaders.pieceAt(new Vect2i(6, 7)) == null && 
					ChessInvaders.pieceAt(new Vect2i(7, 7)) != null && 
					!ChessInvaders.pieceAt(new Vect2i(7, 7)).moved) {
					if (ChessInvaders.danger_spaces.Contains(new Vect2i(3, 7))) return false;
					if (ChessInvaders.danger_spaces.Contains(new Vect2i(4, 7))) return false;
					return base.canMoveTo(dest);
				}
			}
			
			var offset = dest - location;
			// A normal step allows at most 1 on each axis, so (3,7) to (4,6) passes, while (3,7)
			// to (5,7) is possible only by castling.
			if (Tools.abs(offset.x) > 1 || Tools.abs(offset.y) > 1) return false; 
			return base.canMoveTo(dest);
		}
		
		public override bool canReinforce(Vect2i dest) {
			// Sets ghost on the occupant only while base.canMoveTo runs and clears it afterwards.
			// Unlike canMoveTo, this does not check danger_spaces or castling.
			var piece = ChessInvaders.pieceAt(dest);
			if (piece != null) piece.ghost = true;
			
			bool result = true;
			var offset = dest - location;
			if (Tools.abs(offset.x) > 1 || Tools.abs(offset.y) > 1) result = false; 
			else result = base.canMoveTo(dest);
				
			if (piece != null) piece.ghost = false;
			return result;
		}
	}
	
	public class Secret : Piece {
		public Secret(Vect2i loc, bool isComputer) : base("Frog", loc, isComputer, false) {}
		public override void setSprite() {
			sprite = ChessInvaders.art["pieces/" + (isComputer ? "wfrogHD": "bfrogHD")];
		}
		
		public override bool canReinforce(Vect2i dest) {return false;}
		public override bool canMoveTo(Vect2i dest) {
			if (dest.x < 0 || dest.x > 7 || dest.y < 0 || dest.y > 7) return false;
			if (ChessInvaders.pieceAt(dest) != null) return false;
			// Both offsets must be at most 2 and one must be exactly 2. From (3,3), (5,4) and
			// (5,5) pass, while (4,4) and (5,6) fail.
			if (Math.Abs(location.x - dest.x) > 2 || Math.Abs(location.y - dest.y) > 2) return false;
			if (Math.Abs(location.x - dest.x) == 2) return true;
			if (Math.Abs(location.y - dest.y) == 2) return true;
			return false;
		}
		
		public override List<Vect2i> findAvailableMoves(bool capture_only = false) {
			var list = new List<Vect2i>();
			// capture_only yields nothing, because canMoveTo accepts only empty cells.
			if (capture_only) return list;
			for (int x=(location.x >= 8)?8:0;x<12; x++) {
				for (int y=(location.x >= 8)?-4:0;y<8; y++) {
					if (canMoveTo(new Vect2i(x, y))) list.Add(new Vect2i(x, y)); 
				}
			}
			
			return list;
		}
	}
}
