/*
 * Spawns a light as a child of this object and fades its intensity linearly to zero over the
 * exploder's duration, then destroys it.
 */
using UnityEngine;
using System.Collections;

public class LightComponent : ExploderComponent {

	public Light lightning;
	public float radius = 0;
	
	IEnumerator lightUp (Exploder exploder){

		Light light = Instantiate(lightning, transform.position, transform.rotation);
		light.transform.parent = transform;
		light.range = radius;
		float startIntencity = light.intensity;
		float startTime = Time.time;
		while((exploder.explodeDuration>Time.time-startTime))
		{
			light.intensity = Mathf.Lerp(startIntencity, 0, (Time.time-startTime)/exploder.explodeDuration);
			
			yield return new WaitForEndOfFrame();
		}
		
		Destroy(light.gameObject);
		yield return null;
	}
	
	override public void onExplosionStarted (Exploder exploder)
	{
		// A radius at or below 0.0001 counts as unset and takes the exploder's radius, which then
		// stays for later explosions.
		if (radius<0.0001f)
			radius = exploder.radius;
		
		StartCoroutine("lightUp", exploder);
	}
}
