/*
 * Serializable description of one store product with its per-store IDs.
 */
using UnityEngine;

[System.Serializable]
public class MyProduct {
	public string name;
	public string androidName;
	public string iosName;
	public string localizedPriceString;
}
