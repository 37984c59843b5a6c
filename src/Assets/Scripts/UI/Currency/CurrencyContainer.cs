using UnityEngine;
using UnityEngine.UI;

public class CurrencyContainer : MonoBehaviour 
{
	public Image ContainerImg { get; protected set; }
	public Image CurrencyIcon { get; protected set; }

	// Use this for initialization
	private void Awake()
	{
		// This includes an Image on this object itself. The first found is the container and the
		// second the icon; fewer than two leaves the rest null.
		Image[] images = GetComponentsInChildren<Image>();
		if(images.Length > 0)
			ContainerImg = images[0];
		if(images.Length > 1)
			CurrencyIcon = images[1];
	}

	private void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}
}
