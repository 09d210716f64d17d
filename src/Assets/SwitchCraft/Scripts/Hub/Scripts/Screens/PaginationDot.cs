/*
 * Marks a page as current or not by showing exactly one of its two images.
 */
using UnityEngine;
using UnityEngine.UI;

public class PaginationDot : MonoBehaviour 
{
	public Image activeImage;
	public Image inactiveImage;

	public void SetActive(bool isActive)
	{
		activeImage.gameObject.SetActive(isActive);
		inactiveImage.gameObject.SetActive(!isActive);
	}
}
