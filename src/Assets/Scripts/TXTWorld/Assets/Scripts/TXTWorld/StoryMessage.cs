/*
 * Parses a five-field record (room x, room y, delay, portrait, text) and, on entering its room,
 * shows the text as a tip with the delay doubled.
 */
using System;

namespace TXTWorld{
public class StoryMessage
{
	public Vect2i room;
	public float delay;
	public string portrait;
	public string message;
	public StoryMessage (string[] msg)
	{
		room = new Vect2i(Convert.ToInt32(msg[0]), Convert.ToInt32(msg[1]));
		delay = (float) Convert.ToDouble(msg[2]);
		portrait = msg[3];
		message = msg[4];
	}
	
	public void activate(Room r){
		if(r.position_in_world == room){
			Conductor.tips.addTip(message, delay*2, true, portrait);
		}
	}
}

}
