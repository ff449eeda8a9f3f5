// Stands in for the Fiksu Unity plugin (install attribution): the component the analytics object carries, and the
// two uploads the game makes, which print what they would send.
using System.Globalization;
using UnityEngine;

public class Fiksu : MonoBehaviour
{
	public static void UploadRegistrationEvent(string username)
	{
		Debug.Log("Fiksu: registration event, username \"" + username + "\"");
	}

	public static void UploadPurchaseEvent(string username, double price, string currency)
	{
		Debug.Log("Fiksu: purchase event, username \"" + username + "\", " + price.ToString("0.00", CultureInfo.InvariantCulture) + " " + currency);
	}
}
