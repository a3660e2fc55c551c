using UnityEngine;


// Blinks the eyes of the player now and then: the closed eyes show for a moment instead of the open ones.
public class PlayerBlink : MonoBehaviour
{
	[SerializeField] private GameObject eyesOpen;
	[SerializeField] private GameObject eyesClosed;
	[SerializeField] private Vector2 blinkInterval = new Vector2( 2f, 5f );
	[SerializeField] private float blinkTime = .12f;

	float nextBlink;
	float openTime;
	bool closed;


	void OnEnable()
	{
		SetEyes( false );
		nextBlink = Time.time + Random.Range( blinkInterval.x, blinkInterval.y );
	}


	void OnDisable()
	{
		SetEyes( false );
	}


	void Update()
	{
		if( closed )
		{
			if( Time.time >= openTime )
				SetEyes( false );
			return;
		}

		if( Time.time >= nextBlink )
		{
			SetEyes( true );
			openTime = Time.time + blinkTime;
			nextBlink = Time.time + Random.Range( blinkInterval.x, blinkInterval.y );
		}
	}


	void SetEyes( bool close )
	{
		closed = close;
		eyesOpen.SetActive( !close );
		eyesClosed.SetActive( close );
	}
}
