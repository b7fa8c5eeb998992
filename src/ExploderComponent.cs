/*
 * Base class for effects an exploder notifies when its explosion starts.
 */
using UnityEngine;

public abstract class ExploderComponent : MonoBehaviour{
	abstract public void onExplosionStarted (Exploder exploder);
	void Start () {}
}
