using System;

namespace WIHICS
{
	//one stop on the kidnapper's trail; a null witness_response marks the hideout
	public class Place
	{
		public string place;
		public string witness_response;
		public string informant_response;

		public Place(string place, string witness_response, string informant_response)
		{
			this.place = place;
			this.witness_response = witness_response;
			this.informant_response = informant_response;
		}
	}
}
