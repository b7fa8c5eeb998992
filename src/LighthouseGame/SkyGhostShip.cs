/*
 * Shows a ghost ship crossing the sky along a fixed path for Lifetime seconds. Show sets the
 * anchor and start time. Update then feeds Evaluate the elapsed time, unless the ship is Frozen or
 * held for the current frame, and hides it once the time reaches Lifetime. Evaluate places the
 * vessel, sets shader opacity and traces the trailing wisps.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace LighthouseGame
{
    // A faint ghost ship that makes a bounded transit across the sky, fading in and out over its lifetime.
    public class SkyGhostShip : MonoBehaviour
    {
        public Transform Vessel;
        public Renderer[] Surfaces;
        public LineRenderer[] Wisps;
        public const int Points = 240; public const float Lifetime = 34;
        /// <summary>
        /// heldFrame stores the frame number from HoldForPhoto. It starts at -1 so no frame is
        /// skipped.
        /// </summary>
        private Vector3 anchor; private Quaternion basis; private float started; private int heldFrame=-1;
        public bool Showing { get; private set; } public bool Frozen; public float Age { get; private set; }
        public float Opacity { get; private set; }
        private MaterialPropertyBlock properties; private Vector3[] line=new Vector3[36];
        private void Awake(){properties=new MaterialPropertyBlock();Hide();}
        public Vector3 Focus=>Vessel.position+Vector3.up*7;
        public void Show(Vector3 position,Quaternion rotation){anchor=position;basis=rotation;started=Time.time;Frozen=false;Showing=true;Vessel.gameObject.SetActive(true);Evaluate(0);}
        public void Hide(){Showing=false;if(Vessel)Vessel.gameObject.SetActive(false);if(Wisps!=null)foreach(var w in Wisps)w.enabled=false;}
        /// <summary>
        /// Skips only the current frame's Update, keeping the pose still for a photo.
        /// </summary>
        public void HoldForPhoto()=>heldFrame=Time.frameCount;
        private void Update(){if(!Showing||Frozen||heldFrame==Time.frameCount)return;float age=Time.time-started;if(age>=Lifetime){Hide();return;}Evaluate(age);}
        public void Evaluate(float age)
        {
            Age=age;float t=age/Lifetime;
            // Fades in over 3 s and out over the last 4 s. At age 1.5 the first factor is
            // SmoothStep(0,1,0.5)=0.5.
            Opacity=Mathf.SmoothStep(0,1,Mathf.Clamp01(age/3))*Mathf.SmoothStep(0,1,Mathf.Clamp01((Lifetime-age)/4));
            // Moves from -46 to 46 along the basis x axis, rising from 48 to 57 at the midpoint.
            Vector3 position=anchor+basis*new Vector3(Mathf.Lerp(-46,46,t),48+Mathf.Sin(t*Mathf.PI)*9,Mathf.Sin(t*Mathf.PI*2)*10);
            Vessel.SetPositionAndRotation(position,basis*Quaternion.Euler(Mathf.Sin(age*.4f)*2,-90+Mathf.Cos(t*Mathf.PI*2)*12,Mathf.Sin(age*.32f)*3));
            properties.SetFloat("_Opacity",Opacity);foreach(var r in Surfaces)if(r)r.SetPropertyBlock(properties);
            // Each wisp is a line of 36 points trailing from 8 to 48 units along the vessel's
            // local z. Wisp index 1 is centered, and the end color's alpha is 0, so the line fades
            // out toward its far end.
            for(int w=0;w<Wisps.Length;w++){var wisp=Wisps[w];wisp.enabled=Showing;wisp.startColor=new Color(.14f,.67f,.69f,Opacity*.22f);wisp.endColor=new Color(.12f,.34f,.54f,0);for(int i=0;i<line.Length;i++){float u=i/(float)(line.Length-1);line[i]=Vessel.TransformPoint(new Vector3((w-1)*1.8f+Mathf.Sin(u*10+age*.7f+w)*u*2,-.7f-u*3,8+u*40));}wisp.SetPositions(line);}
        }
        /// <summary>
        /// Counts as visible only above 0.2 opacity.
        /// </summary>
        public bool VisibleIn(Camera camera)=>Showing&&Opacity>.2f&&PhotoEvidence.Vessel(camera,Vessel);
    }
}
