/*
 * Polls its ParticleSystem every half second while enabled and returns the object to ObjectPool
 * once no particles, counting children, remain alive.
 */
using System.Collections;
using UnityEngine;
using IdleEngine.Modules;

public class AutoRecycleParticles : MonoBehaviour
{
	private ParticleSystem _particles;

	private void Awake()
	{
		_particles = GetComponent<ParticleSystem>();
	}

	private void OnEnable()
	{
		StartCoroutine(CheckIfAlive());
	}

	IEnumerator CheckIfAlive()
	{
		while (true) {
			yield return new WaitForSeconds(0.5f);

			if (!_particles.IsAlive(true)) {
				ObjectPool.instance.Recycle(gameObject);
			}
		}
	}
}
