/*
 * Breaks a ship model apart over a scripted clock and poses every piece from that clock alone.
 * Initialize caches the intact and broken state objects and every child whose name starts with
 * BREAK_, along with each piece's rest transform, its pose relative to Vessel and its release
 * time. Evaluate shows the matching state objects and moves each piece: pieces not yet released
 * return to rest, while released ones drift, roll and then sink (hull) or ride the ocean height
 * from Sample. Restore returns everything to rest. VisibleFragments and HullInFrame test pieces
 * against a camera through PhotoEvidence.Point.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using Unity.Mathematics;

namespace LighthouseGame
{
    public class ShipDestruction : MonoBehaviour
    {
        public Transform Vessel;
        public float ShipScale = 1f;
        public bool EnabledForAttack;
        public float Clock;
        public Vector3 AttackOrigin;
        public Quaternion AttackHeading;
        public int ReleasedCount { get; private set; }
        public int FloatingCount { get; private set; }
        public float LargestWaveError { get; private set; }
        public bool Broken => ReleasedCount > 0;
        private Piece[] pieces;
        private Vector3[] releasePositions;
        private Quaternion[] releaseRotations;
        private bool[] released;
        private Transform[] intactCanvas;
        private Transform[] brokenCanvas;
        /// <summary>
        /// Offset and RelativeRotation are measured against Vessel when Initialize runs. Index
        /// counts only within the piece's own kind (mast, hull or deck).
        /// </summary>
        private struct Piece { public Transform T; public Vector3 LocalPosition, LocalScale, Offset; public Quaternion LocalRotation, RelativeRotation; public float Release; public bool Mast, Hull; public int Index; }
        public void Initialize()
        {
            // Later calls return here, so the rest poses are captured once, on the first Restore
            // or Evaluate. Vessel must already be set by then.
            if (pieces != null) return;
            intactCanvas = GetComponentsInChildren<Transform>(true).Where(t => t.name.StartsWith("STATE_Intact")).ToArray();
            brokenCanvas = GetComponentsInChildren<Transform>(true).Where(t => t.name.StartsWith("STATE_Broken")).ToArray();
            var found = GetComponentsInChildren<Transform>(true).Where(t => t.name.StartsWith("BREAK_")).ToArray();
            pieces = new Piece[found.Length]; int mast = 0, hull = 0, deck = 0;
            releasePositions = new Vector3[pieces.Length];
            releaseRotations = new Quaternion[pieces.Length];
            released = new bool[pieces.Length];
            for (int i = 0; i < found.Length; i++)
            {
                var t = found[i];
                bool isMast = t.name.StartsWith("BREAK_Mast"), isHull = t.name.StartsWith("BREAK_Hull");
                // Each kind has its own counter, so the first mast, the first hull piece and the
                // first deck piece all get index 0.
                int index = isMast ? mast++ : isHull ? hull++ : deck++;
                // Release times step up by index, so masts release at 36.8, 38.45, 40.1 and so on,
                // hull pieces from 42 in steps of 0.8, and deck pieces from 37.6 in steps of 0.31.
                pieces[i] = new Piece { T=t, LocalPosition=t.localPosition, LocalScale=t.localScale, LocalRotation=t.localRotation,
                    Offset=Vessel.InverseTransformPoint(t.position), RelativeRotation=Quaternion.Inverse(Vessel.rotation)*t.rotation,
                    Release=isMast ? 36.8f+index*1.65f : isHull ? 42f+index*0.8f : 37.6f+index*0.31f,
                    Mast=isMast, Hull=isHull, Index=index };
            }
        }
        public void Restore()
        {
            // Clearing released makes the next Evaluate capture fresh start poses.
            Initialize(); FloatingCount = ReleasedCount = 0; System.Array.Clear(released, 0, released.Length);
            foreach (var t in intactCanvas) t.gameObject.SetActive(true);
            foreach (var t in brokenCanvas) t.gameObject.SetActive(false);
            foreach (var p in pieces) { p.T.localPosition=p.LocalPosition; p.T.localRotation=p.LocalRotation; p.T.localScale=p.LocalScale; }
        }
        public void Evaluate(float clock, Vector3 origin, Quaternion heading, bool attack)
        {
            Initialize(); Clock = clock; AttackOrigin=origin; AttackHeading=heading; EnabledForAttack=attack;
            // The state objects switch at 37.1, separately from each piece's own release time.
            bool broken = attack && clock >= 37.1f;
            foreach (var t in intactCanvas) if (t.gameObject.activeSelf == broken) t.gameObject.SetActive(!broken);
            foreach (var t in brokenCanvas) if (t.gameObject.activeSelf != broken) t.gameObject.SetActive(broken);
            FloatingCount = ReleasedCount = 0; LargestWaveError=0f;
            for (int i=0;i<pieces.Length;i++)
            {
                var p = pieces[i]; p.T.localScale=p.LocalScale;
                // Clearing the flag here means that moving the clock back before a release, or
                // turning attack off, makes the start pose be captured again later.
                if (!attack || clock < p.Release) { p.T.localPosition=p.LocalPosition; p.T.localRotation=p.LocalRotation; released[i]=false; continue; }
                // Even indices drift to one side and odd indices to the other.
                ReleasedCount++; float t = clock - p.Release, side = p.Index%2==0 ? -1 : 1;
                // Within half a second of release, the start is the piece's current world
                // position. When the clock arrives later, the start is rebuilt from origin,
                // heading and Offset, so scrubbing gives the same result whatever pose the ship is
                // in.
                if (!released[i]) { p.T.localPosition=p.LocalPosition; p.T.localRotation=p.LocalRotation; releasePositions[i]=t<.5f?p.T.position:origin+heading*Quaternion.Euler(0,0,8f)*p.Offset; releaseRotations[i]=Quaternion.Inverse(heading)*p.T.rotation; released[i]=true; }
                Vector3 start=releasePositions[i], drift=heading*new Vector3(side*(p.Mast?8:p.Hull?3:5),0,(p.Index-1)*(p.Hull?3:.7f));
                // eased rises toward 1: at t=2, 1-e^-0.9 ≈ 0.59.
                float eased=1-Mathf.Exp(-t*.45f); var pose=start+drift*eased; var rot=heading*Quaternion.Euler((p.Hull?side*18:side*12)*eased,side*t*(p.Mast?1.1f:4),p.Mast?side*Mathf.SmoothStep(0,84,Mathf.Clamp01(t/3.4f)):side*28*eased)*releaseRotations[i];
                // Hull pieces drop 30 units between t=2 and t=15, and this replaces the rotation
                // built above.
                if (p.Hull){pose.y=start.y-Mathf.SmoothStep(0,30,Mathf.Clamp01((t-2)/13f));rot=heading*Quaternion.Euler(side*t*2,side*eased*9,side*Mathf.SmoothStep(0,55,Mathf.Clamp01(t/12f)))*releaseRotations[i];}
                else
                {
                    // Heave the pieces onto the sampled swell while preserving the bounded local scatter.
                    pose += heading * new Vector3(side, 0f, .25f)*(Mathf.Max(0f,t-4f)*.22f);
                    float wave=Sample(pose)+(p.Mast?.35f:.16f);
                    float settle=p.Mast?4.4f:2.5f;
                    // Before settle, the height arcs up by 2 or 3 units and blends toward the
                    // wave. At t=settle, sin(π)=0 and the blend weight reaches 1, so y equals the
                    // wave height.
                    pose.y=Mathf.Lerp(start.y+Mathf.Sin(Mathf.Clamp01(t/settle)*Mathf.PI)*(p.Mast?2:3),wave,Mathf.SmoothStep(0,1,Mathf.Clamp01(t/settle)));
                    if(t>=settle){FloatingCount++;LargestWaveError=Mathf.Max(LargestWaveError,Mathf.Abs(pose.y-wave));
                        // Masts turn toward an upright pose over the 3 s after settling.
                        if(p.Mast){var upright=heading*Quaternion.Euler(90,side*(12+p.Index*13),0)*p.RelativeRotation;rot=Quaternion.Slerp(rot,upright,Mathf.SmoothStep(0,1,Mathf.Clamp01((t-settle)/3f)));}
                        // Heights are sampled 2 units to each side, so the slopes in the next line
                        // use a run of 4.
                        float ahead=Sample(pose+heading*Vector3.forward*2), astern=Sample(pose-heading*Vector3.forward*2), rs=Sample(pose+heading*Vector3.right*2), ls=Sample(pose-heading*Vector3.right*2);
                        rot=Quaternion.AngleAxis(Mathf.Atan2(rs-ls,4)*Mathf.Rad2Deg,heading*Vector3.forward)*Quaternion.AngleAxis(-Mathf.Atan2(ahead-astern,4)*Mathf.Rad2Deg,heading*Vector3.right)*rot;}
                        // From 78 s on, the floating wreckage sinks.
                        pose.y-=Mathf.SmoothStep(0,12,Mathf.Clamp01((clock-78)/10));
                } p.T.SetPositionAndRotation(pose,rot);
            }
        }
        public bool VisibleFragments(Camera camera)
        {
            if (pieces == null || !Broken) return false;
            // Stops as soon as two non-hull pieces released by Clock pass the camera test.
            int seen=0; foreach(var p in pieces) if(!p.Hull && Clock>=p.Release && PhotoEvidence.Point(camera,p.T.position,true,Vessel) && ++seen>=2) return true;
            return false;
        }
        public bool HullInFrame(Camera camera)
        {
            if(pieces==null)return false; int seen=0;
            // Only hull renderers whose bounds diagonal is longer than 2 count. The tested point
            // sits 65% of the way from the bounds' center to their top, and three hits are needed.
            // Broken is not checked here.
            foreach(var p in pieces)if(p.Hull)foreach(var r in p.T.GetComponentsInChildren<MeshRenderer>())if(r.bounds.size.sqrMagnitude>4&&PhotoEvidence.Point(camera,r.bounds.center+Vector3.up*r.bounds.extents.y*.65f,true,Vessel)&&++seen>=3)return true;
            return false;
        }
        /// <summary>
        /// Returns 0 when there is no active environment, no ocean, or the projection onto the
        /// water fails.
        /// </summary>
        public static float Sample(Vector3 position)
        {
            var cinematic = CinematicEnvironment.Active; if(!cinematic||!cinematic.Ocean)return 0;
            var search=new WaterSearchParameters{targetPositionWS=position,startPositionWS=position,error=.06f,maxIterations=8,includeDeformation=true};
            return cinematic.Ocean.ProjectPointOnWaterSurface(search,out var result)?result.projectedPositionWS.y:0;
        }
    }
}
