// Stand-in for UnityEngine's Collision: what OnCollisionEnter receives. The stand-in's physics has no collision
// response, so whoever plays the engine's part builds one and sends it.
namespace UnityEngine
{
    public class Collision
    {
        // other: the collider that was hit; contacts: their normals point towards the receiving collider.
        public Collision(Collider other, Vector3 relativeVelocity, params ContactPoint[] contacts)
        {
            collider = other;
            rigidbody = other != null ? other.attachedRigidbody : null;
            this.relativeVelocity = relativeVelocity;
            this.contacts = contacts ?? new ContactPoint[0];
        }

        /// <summary>
        /// Settable here, unlike Unity, where these properties are read-only.
        /// </summary>
        public Vector3 relativeVelocity { get; set; }
        public ContactPoint[] contacts { get; set; } = new ContactPoint[0];
        public Collider collider { get; set; }
        public Rigidbody rigidbody { get; set; }

        // The hit Rigidbody's object if there is one, else the collider's.
        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider != null ? collider.gameObject : null;
        public Transform transform => rigidbody != null ? rigidbody.transform : collider != null ? collider.transform : null;
    }
}
