/*
 * Destroys its own object once its particle system has no live particles.
 */
using UnityEngine;

public class ParticleSystemOneShot : MonoBehaviour
{
	void Update()
	{
		if(particleSystem.IsAlive())
			return;
		
		Destroy(gameObject);
	}
}
