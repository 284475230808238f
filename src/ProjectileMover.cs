/*
 * Drives the visuals of one projectile. At start it spawns a muzzle flash and schedules both the
 * flash and the projectile to vanish after the time needed to reach the destination at speed. Each
 * physics step moves the flash forward. On collision it spawns an oriented impact effect, releases
 * detached children and destroys itself. SetDestination must be called before Start runs, or the
 * flight time is measured to the origin.
 */
using UnityEngine;

public class ProjectileMover : MonoBehaviour {

	public float speed = 15f;
	public float hitOffset = 0f;

	public bool UseFirePointRotation;

	public Vector3 rotationOffset = new Vector3(0, 0, 0);
	public GameObject hit;
	public GameObject flash;
	private Rigidbody rb;
	public GameObject[] Detached;

	private GameObject flashInstance;
	private Vector3 destination;

	void Start () {
		rb = GetComponent <Rigidbody>();

		// Flight time in seconds: 30 units at speed 15 gives 2, after which the flash and the
		// projectile are destroyed.
		float t = Vector3.Distance(this.transform.position,this.destination)/speed;
		if (flash != null)
		{
			var flashInstance = Instantiate(flash, transform.position, Quaternion.identity);
			flashInstance.transform.forward = gameObject.transform.forward;
			var flashPs = flashInstance.GetComponent<ParticleSystem>();
			float flyTime = t;
			if (flashPs != null)
			{
				Destroy(flashInstance, flyTime);
			}
			else
			{
				var flashPsParts = flashInstance.transform.GetChild(0).GetComponent<ParticleSystem>();
				Destroy(flashInstance,flyTime);
			}

			this.flashInstance = flashInstance;
		}
		Destroy(gameObject,t);
	}
	private void FixedUpdate ()
	{
		if (speed != 0)
		{
			if(flashInstance != null){
				// Inside FixedUpdate, Time.deltaTime returns the fixed step, so the flash advances
				// speed units per second along the projectile's forward direction.
				flashInstance.transform.position += transform.forward * (speed * Time.deltaTime);
			}
		}
	}
	void OnCollisionEnter (Collision collision)
	{
		rb.constraints = RigidbodyConstraints.FreezeAll;
		// Setting speed to 0 stops FixedUpdate from moving the flash any further.
		speed = 0;
		ContactPoint contact = collision.contacts [0];
		Quaternion rot = Quaternion.FromToRotation (Vector3.up, contact.normal);
		Vector3 pos = contact.point + contact.normal * hitOffset;

		if (hit != null) {
			var hitInstance = Instantiate (hit, pos, rot);
			// Orientation priority: first the projectile's rotation turned 180 degrees about y,
			// then rotationOffset if it is non-zero, and otherwise facing along the contact
			// normal.
			if (UseFirePointRotation) {
				hitInstance.transform.rotation = gameObject.transform.rotation * Quaternion.Euler (0, 180f, 0);
			} else if (rotationOffset != Vector3.zero) {
				hitInstance.transform.rotation = Quaternion.Euler (rotationOffset);
			} else {
				hitInstance.transform.LookAt (contact.point + contact.normal);
			}
			var hitPs = hitInstance.GetComponent<ParticleSystem> ();
			if (hitPs != null) {
				// The effect lives for its particle duration, read from the root object or, when
				// the root has no ParticleSystem, from its first child.
				MonoBehaviour.Destroy (hitInstance, hitPs.main.duration);
			} else {
				var hitPsParts = hitInstance.transform.GetChild (0).GetComponent<ParticleSystem> ();
				MonoBehaviour.Destroy (hitInstance, hitPsParts.main.duration);
			}
		}

		foreach (GameObject detachedPrefab in Detached) {
			if (detachedPrefab != null) {
				// Unparenting keeps these objects alive when the projectile is destroyed below.
				detachedPrefab.transform.parent = null;
			}
		}
		MonoBehaviour.Destroy (gameObject);
	}
	public void SetDestination(Vector3 pos)
	{
		destination = pos;
	}
}
