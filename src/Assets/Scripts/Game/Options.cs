namespace ChessInvaders {
	//settings TXT World sets before it pushes the game
	public static class Options {
		public static int ai_quant;
	}
}
