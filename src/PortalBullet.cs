/*
 * Moves a projectile along a set direction each physics step once Shot is called, then deactivates
 * it when it leaves a collider or trigger, or after it travels a set distance. Contact raises
 * OnBulletEnter and distance raises OnBulletOut, each with the final position. Disabling clears
 * the shot flag, so a reactivated bullet stays still until Shot is called again.
 */
using System.Collections;
using UnityEngine;

public class PortalBullet : MonoBehaviour
{
	public event PortalBullet.BulletEnterHandler OnBulletEnter;

	public event PortalBullet.BulletDistanceHandler OnBulletOut;

	private void Start()
	{
		this.rb = base.GetComponent<Rigidbody>();
	}

	private void FixedUpdate()
	{
		if (this.isShot)
		{
			// The direction is not normalized here, so its length scales the speed.
			this.rb.transform.position += this.diraction * this.shotSpeed * Time.deltaTime;
		}
	}

	public void Shot(Vector3 direction)
	{
		base.transform.rotation = Quaternion.LookRotation(direction);
		this.diraction = direction;
		this.isShot = true;
	}

	public void StartCheckingDistance(float distance)
	{
		base.StartCoroutine(this.checkDistance(distance));
	}

	private IEnumerator checkDistance(float flightDistance)
	{
		Vector3 startPos = base.transform.position;
		float distance = 0f;
		// Compares squared values to skip a square root: a limit of 5 ends once sqrMagnitude
		// exceeds 25.
		while (distance <= flightDistance * flightDistance)
		{
			yield return null;
			distance = (base.transform.position - startPos).sqrMagnitude;
		}
		if (this.OnBulletOut != null)
		{
			this.OnBulletOut(base.transform.position);
		}
		base.gameObject.SetActive(false);
		yield break;
	}

	private void OnCollisionExit(Collision col)
	{
		// Exits reported after deactivation raise no event.
		if (!base.gameObject.activeInHierarchy)
		{
			return;
		}
		if (this.OnBulletEnter != null)
		{
			this.OnBulletEnter(base.transform.position);
		}
		// Stops the distance check so a bullet that already hit never also raises OnBulletOut.
		base.StopAllCoroutines();
		base.gameObject.SetActive(false);
	}

	private void OnTriggerExit(Collider col)
	{
		if (!base.gameObject.activeInHierarchy)
		{
			return;
		}
		if (this.OnBulletEnter != null)
		{
			this.OnBulletEnter(base.transform.position);
		}
		base.StopAllCoroutines();
		base.gameObject.SetActive(false);
	}

	private void OnDisable()
	{
		this.isShot = false;
	}

	private Rigidbody rb;

	private Vector3 diraction;

	private bool isShot;

	[SerializeField]
	private float shotSpeed = 20f;

	public delegate void BulletEnterHandler(Vector3 pos);

	public delegate void BulletDistanceHandler(Vector3 pos);
}
