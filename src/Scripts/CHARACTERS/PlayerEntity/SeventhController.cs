using UnityEngine;


// Character motor of Raccoo, his clones and Pru: it moves the CharacterController by the moves its owner asks for,
// plus gravity, external forces and inertia, once per fixed step (SC_Update), and finds the ground under it.
[RequireComponent( typeof(CharacterController) )]
public class SeventhController : MonoBehaviour
{
	public delegate void LandDelegate( RaycastHit hit );
	public event LandDelegate OnLandCallback;

	[Header("•Jump")]
	public float jumpPower = 5f;
	[SerializeField] private float cutJumpFactor = .5f;

	[Header("•Gravity")]
	[SerializeField] private float jumpingMultiplier = 2f;
	[SerializeField] private float fallingMultiplier = 2.5f;

	[Header("•Friction")]
	public float defaultFriction = 1f;
	public float airFriction = .05f;
	public float friction = 1f;

	[Header("•Ground Checker")]
	[SerializeField] private LayerMask groundLayer = Physics.DefaultRaycastLayers;
	[SerializeField] private float groundCastOrigin = .25f;
	[SerializeField] private float groundCastRadius = .2f;
	[SerializeField] private float groundSnapDistance = .1f;
	public bool isGrounded;
	public bool isOnFeet;
	public Vector3 surfaceNormal = Vector3.up;

	[Header("•Velocities")]
	public Vector3 accel_gravity;
	public Vector3 externalForces;
	public Vector3 inertia;
	[HideInInspector] public bool isJumping;
	[HideInInspector] public bool isKinematic;

	// velocity it moves by besides the moves asked; setting it changes the gravity part
	public Vector3 move
	{
		get { return inertia + accel_gravity + (useExternalForces ? externalForces : Vector3.zero); }
		set { accel_gravity += value - move; }
	}

	CharacterController cc;
	float defaultHeight;
	float defaultRadius;
	Vector3 defaultCenter;

	bool useGravity = true;
	bool useExternalForces;
	bool ignoreInertia;
	Vector3 motion;
	Transform ground;
	Collider groundCollider;
	RaycastHit[] hits = new RaycastHit[16];


	void Awake()
	{
		cc = GetComponent<CharacterController>();
	}


	void Start()
	{
		defaultHeight = cc.height;
		defaultRadius = cc.radius;
		defaultCenter = cc.center;

		// grounded or not from the first frame on
		CheckGround();
	}


	// always called once per fixed step by the owner
	public void SC_Update()
	{
		if( isKinematic || !cc.enabled )
		{
			motion = Vector3.zero;
			return;
		}

		float dt = Time.fixedDeltaTime;

		// gravity
		if( useGravity )
		{
			if( isGrounded && accel_gravity.y <= 0 )
				accel_gravity = Vector3.zero;
			else
			{
				float m = (isJumping && accel_gravity.y > 0) ? jumpingMultiplier : fallingMultiplier;
				accel_gravity += Physics.gravity * (m * dt);
			}
		}

		// own moves keep their momentum as much as the friction lets them
		Vector3 walk = motion / dt;
		inertia = ignoreInertia ? walk : Vector3.Lerp( inertia, walk, friction );
		ignoreInertia = false;
		motion = Vector3.zero;

		Vector3 delta = (inertia + (useGravity ? accel_gravity : Vector3.zero)) * dt;

		if( useExternalForces )
		{
			delta += externalForces * dt;
			externalForces *= 1f - friction;
		}

		cc.Move( delta );
		CheckGround();
	}


	public void Move( Vector3 motion )
	{
		this.motion += motion;
	}


	public void RawMove( Vector3 motion )
	{
		cc.Move( motion );
	}


	public void Jump()
	{
		accel_gravity.y = jumpPower;
	}


	public void CutJump()
	{
		if( accel_gravity.y > 0 )
			accel_gravity.y *= cutJumpFactor;
	}


	public void AddForce( Vector3 force )
	{
		externalForces += force;
	}


	public void AddGravityAccel( float value )
	{
		accel_gravity.y += value;
	}


	public void UseGravity( bool value )
	{
		useGravity = value;
	}


	public void UseExternalForces( bool value )
	{
		useExternalForces = value;
	}


	public void IgnoreInertiaThisFrame()
	{
		ignoreInertia = true;
	}


	public void DampInertia()
	{
		DampInertia( 0f );
	}


	public void DampInertia( float factor )
	{
		inertia *= factor;
	}


	public void Rotate( Quaternion rotation )
	{
		transform.rotation = rotation;
	}


	public void Rotate( Vector3 forward )
	{
		transform.rotation = Quaternion.LookRotation( forward, Vector3.up );
	}


	public void DetectCollisions( bool value )
	{
		cc.detectCollisions = value;
	}


	public void GetCharController( out float height, out float radius, out Vector3 center )
	{
		height = cc.height;
		radius = cc.radius;
		center = cc.center;
	}


	public void SetCharController( float height, float radius, Vector3 center )
	{
		cc.height = height;
		cc.radius = radius;
		cc.center = center;
	}


	public void ResetCharController()
	{
		SetCharController( defaultHeight, defaultRadius, defaultCenter );
	}


	void CheckGround()
	{
		bool wasGrounded = isGrounded;
		Transform lastGround = ground;

		RaycastHit hit;
		bool found = CastDown( groundCastRadius, out hit );

		// how far the ground is below the feet (the controller keeps its skin width off it)
		float gap = found ? hit.distance - (groundCastOrigin - groundCastRadius) - cc.skinWidth : 0f;
		float rising = accel_gravity.y + (useExternalForces ? externalForces.y : 0f);

		isGrounded = found && gap <= groundSnapDistance && rising <= 0;

		if( isGrounded )
		{
			surfaceNormal = hit.normal;

			RaycastHit center;
			isOnFeet = CastDown( .01f, out center );

			// stay on the ground walking down slopes and steps
			if( gap > 0 )
				cc.Move( Vector3.down * gap );

			if( hit.collider != groundCollider && useGravity )
			{
				SurfaceFriction surface = hit.collider.GetComponent<SurfaceFriction>();
				friction = surface != null ? surface.friction : defaultFriction;
			}

			ground = hit.transform;
			groundCollider = hit.collider;
		}
		else
		{
			isOnFeet = false;
			surfaceNormal = Vector3.up;
			ground = null;
			groundCollider = null;
		}

		// tell the surface it was left
		if( lastGround != null && lastGround != ground )
		{
			ILeaveGroundCallback leave = lastGround.GetComponent<ILeaveGroundCallback>();
			if( leave != null )
				leave.OnLeaveGround( transform );
		}

		if( isGrounded && !wasGrounded && OnLandCallback != null )
			OnLandCallback( hit );
	}


	// nearest solid ground below the feet, leaving out its own colliders
	bool CastDown( float radius, out RaycastHit hit )
	{
		Vector3 feet = transform.TransformPoint( cc.center ) + Vector3.down * (cc.height * .5f);
		Vector3 origin = feet + Vector3.up * groundCastOrigin;
		float distance = groundCastOrigin - radius + cc.skinWidth + groundSnapDistance;
		int count = Physics.SphereCastNonAlloc( origin, radius, Vector3.down, hits, distance, groundLayer );

		hit = default;
		bool found = false;

		for( int i = 0 ; i < count ; i++ )
		{
			if( hits[i].collider.isTrigger || hits[i].collider.transform.IsChildOf( transform ) )
				continue;

			if( !found || hits[i].distance < hit.distance )
			{
				hit = hits[i];
				found = true;
			}
		}

		return found;
	}
}
