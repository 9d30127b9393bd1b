/*
 * Declares a component with no fields or behavior of its own.
 */
using UnityEngine;


public class SpriteBakingStudio : MonoBehaviour
{
	#region Members

	#region Backing Fields

	#endregion

	#endregion
}
