using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One card of the board: turns face up when clicked and face down when told, and reports each
/// turn when it ends.
/// </summary>
public class Card : MonoBehaviour
{
	public delegate void OnClickDelegate(Card card);
	public delegate void OnFlippedDelegate();

	public int index;
	public Sprite frontSprite;
	public Side side = Side.Back;
	public float flipTime = 0.25f;

	public OnClickDelegate onClick;
	public OnFlippedDelegate onCardFlippedFront;
	public OnFlippedDelegate onCardFlippedBack;

	Sprite backSprite;

	void Awake()
	{
		backSprite = GetComponent<Image>().sprite;
	}

	/// <summary>
	/// Called by the card's button. Only a face-down card turns, and only while turns are allowed;
	/// onClick runs at once, so that a third card can't slip in while two are turning.
	/// </summary>
	public void OnCardClicked()
	{
		if (side != Side.Back || !GameManager.Instance().canCardBeFlipped)
		{
			return;
		}
		onClick(this);
		StartCoroutine(Flip(Side.Front));
	}

	public void FlipToBack()
	{
		StartCoroutine(Flip(Side.Back));
	}

	private IEnumerator Flip(Side to)
	{
		side = Side.Middle;
		yield return new WaitForSeconds(flipTime);
		GetComponent<Image>().sprite = (to == Side.Front) ? frontSprite : backSprite;
		side = to;
		if (to == Side.Front)
		{
			onCardFlippedFront();
		}
		else
		{
			onCardFlippedBack();
		}
	}
}
