/*
 * Instantiates the effects prefab at this object and multiplies each child particle system's start
 * speed, start size and local scale by scale, then sets its playback speed.
 */
using UnityEngine;

public class ParticleComponent : ExploderComponent {
	
	public GameObject explosionEffectsContainer;
	public float scale=1;
	public float playbackSpeed = 1;

	override public void onExplosionStarted (Exploder exploder)
	{
		ParticleSystem[] particles = Instantiate(explosionEffectsContainer, transform.position, Quaternion.identity).GetComponentsInChildren<ParticleSystem>();
		foreach (ParticleSystem particle in particles) {
			particle.startSpeed *=scale;
			particle.startSize *= scale;
			particle.transform.localScale *= scale;
			particle.playbackSpeed = playbackSpeed;
		}
	}
}
