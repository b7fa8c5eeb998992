/*
 * Schedules the phenomena in this document. Awake builds one ObservationVfx per catalog entry.
 * Each Update then checks whether the session allows special events, picks a weighted random kind
 * up to 8 s before NextAt, forecasts it over the radio, and spawns it at NextAt. Index
 * Effects.Length stands for the sky ghost ship, which shares lastUsed, Weight and Choose with the
 * catalog kinds. Update and both spawn methods refuse to start anything while two phenomena are
 * showing. PreviewNext is a manual mode, usable only when the session is not running, that steps
 * through each phenomenon.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

namespace LighthouseGame
{
/// <summary>
/// Unity runs lower orders first, so this Update follows scripts left at the default order 0.
/// </summary>
[DefaultExecutionOrder(80)]
public class ObservationDirector : MonoBehaviour
{
    public BlockoutSession Session;
    public Material EffectMaterial,WaterMaterial;
    public ObservationVfx[] Effects{get;private set;}
    public SkyGhostShip Ghost;
    public int SpawnCount{get;private set;}
    private static readonly float[] GhostWeatherWeights={1f,1,3,1,0};
    /// <summary>
    /// Counts the ghost plus every showing effect. Update, Spawn and SpawnGhost stop at 2.
    /// </summary>
    public int ActiveCount{get{int active=Ghost&&Ghost.Showing?1:0;if(Effects!=null)foreach(ObservationVfx effect in Effects)if(effect.Showing)active++;return active;}}
    /// <summary>
    /// readyLast records whether scheduling was enabled on the previous frame; on the first enabled
    /// frame NextAt is re-rolled 6–11 s ahead, overriding the value set in Awake.
    /// </summary>
    System.Random random;bool readyLast;

    public float NextAt{get;private set;}
    public bool Automatic=true;
    public int LastKind=-1;
    /// <summary>
    /// PlannedKind is -1 when nothing is planned; _plannedAt is when the plan was made, used for
    /// the 24 s expiry.
    /// </summary>
    public int PlannedKind{get;private set;}=-1;float _plannedAt;
    void Awake()
    {
        random=new System.Random();
        Effects=new ObservationVfx[ObservationKernels.Catalog.Length];
        // The extra final slot belongs to the ghost. Starting at -1000 lets every kind pass
        // Choose's 45 s cooldown immediately.
        lastUsed=new float[Effects.Length+1];lastUsed[Effects.Length]=-1000;
        for(int i=0;i<Effects.Length;i++)
        {
            GameObject effect=new GameObject(ObservationKernels.Catalog[i].Name);
            effect.transform.SetParent(transform);
            Effects[i]=effect.AddComponent<ObservationVfx>();
            Effects[i].Initialize(i,EffectMaterial,WaterMaterial);
            lastUsed[i]=-1000;
        }
        NextAt=Time.time+8f;
    }
    float Rand(float a,float b){return Mathf.Lerp(a,b,(float)random.NextDouble());}
    public void ResetDay()
    {
        Clear();readyLast=false;LastKind=-1;PlannedKind=-1;
        if(lastUsed!=null)for(int i=0;i<lastUsed.Length;i++)lastUsed[i]=-1000;
        NextAt=Time.time+Rand(6,11);
    }
    public void Clear()
    {if(Effects!=null)foreach(ObservationVfx effect in Effects)effect.Hide();if(Ghost)Ghost.Hide();}
    void Update()
    {
        if(Session.Sleeping)return;
        // While events are locked, or during game over or preparation, showing effects are cleared
        // and the plan is dropped, so scheduling restarts once conditions allow.
        if(!Session.SpecialEventsUnlocked||(Session.Running&&(Session.GameOver||Session.Preparation>0))) {if(readyLast||ActiveCount>0)Clear();readyLast=false;PlannedKind=-1;return;}
        if(!readyLast){NextAt=Time.time+Rand(6,11);readyLast=true;}
        if(PlannedKind>=0)
        {
            // A plan is withdrawn, and its forecast cancelled, when the current weather or hour
            // gives it zero weight or when it is more than 24 s old.
            if(Weight(PlannedKind)<=0||Time.time-_plannedAt>24f)
            {Session.Radio?.CancelForecast(PlannedKind==Effects.Length?"ghostship":ObservationKernels.Catalog[PlannedKind].Key);PlannedKind=-1;}
        }
        // The 8 s window gives the radio a forecast lead time of NextAt-Time.time.
        if(Automatic&&PlannedKind<0&&Time.time>=NextAt-8f&&ActiveCount<2&&Session.CanStartEvent)
        {
            PlannedKind=Choose();_plannedAt=Time.time;
            if(PlannedKind>=0)Session.Radio?.ConsiderForecast(PlannedKind==Effects.Length?"ghostship":ObservationKernels.Catalog[PlannedKind].Key,NextAt-Time.time);
        }
        if(!Automatic||Time.time<NextAt||ActiveCount>=2||!Session.CanStartEvent)return;
        int before=SpawnCount;
        int kind=PlannedKind>=0?PlannedKind:Choose();
        if(kind==Effects.Length)SpawnGhost();
        else if(kind>=0)Spawn(kind);
        // Spawn and SpawnGhost return early when placement fails, so an unchanged SpawnCount means
        // failure: the plan is kept and retried 1.2 s later. A plan made at 10 s that keeps
        // failing is dropped once it passes 34 s.
        if(SpawnCount>before)PlannedKind=-1;
        NextAt=Time.time+(SpawnCount>before?Rand(18f,27f):1.2f);
    }
    public float Weight(int kind)
    {
        if(!Session.SpecialEventsUnlocked)return 0;
        CinematicEnvironment env=CinematicEnvironment.Active;
        int weather=env?(int)env.Weather:0;float hour=env?env.Hour:0;
        // The ghost needs an assigned Ghost and an hour ≤7 or ≥18.
        if(kind==Effects.Length)return Ghost&&(hour<=7||hour>=18)?GhostWeatherWeights[weather]:0;
        ObservationDefinition def=ObservationKernels.Catalog[kind];
        if(def.Night&&hour>7&&hour<18)return 0;
        return def.Weather[weather];
    }
    private int Choose()
    {
        // Roulette selection among kinds that are not showing, are not the last kind, and were
        // last used more than 45 s ago. With weights 1 and 3 the total is 4; a roll of 2.5 becomes
        // 1.5 after the first kind and -1.5 after the second, so the second is returned.
        float total=0;for(int i=0;i<lastUsed.Length;i++)if(!Showing(i)&&i!=LastKind&&Time.time-lastUsed[i]>45f)total+=Weight(i);
        if(total<=0)return -1;
        float roll=Rand(0,total);
        for(int i=0;i<lastUsed.Length;i++)if(!Showing(i)&&i!=LastKind&&Time.time-lastUsed[i]>45f){roll-=Weight(i);if(roll<=0)return i;}
        return -1;
    }
    bool Showing(int i){return i==Effects.Length?(Ghost&&Ghost.Showing):Effects[i].Showing;}
    public void SpawnGhost(bool centered=false)
    {if(Session.Running&&(!Session.CanStartEvent||ActiveCount>=2))return;if(!Ghost)return;
        // Flattened horizontal direction toward SeaEvent; placements are searched along this
        // bearing, and centered mode uses a fixed distance of 225.
        Vector3 toLightHouse=Session.SeaEvent.position;toLightHouse.y=0;toLightHouse.Normalize();
        Vector3 center=toLightHouse*225;
        if(!centered&&!SeaPlacement.TryFind(Session.Player.View,toLightHouse,190,275,new Vector3(180,140,180),65,out center))return;
        Ghost.Show(center,Quaternion.LookRotation(-center.normalized));LastKind=Effects.Length;lastUsed[Effects.Length]=Time.time;SpawnCount++;
    }
    public ObservationVfx Spawn(int kind,bool centered=false)
    {if(Session.Running&&(!Session.CanStartEvent||ActiveCount>=2))return null;kind=Mathf.Clamp(kind,0,Effects.Length-1);
        Vector3 toLightHouse=Session.SeaEvent.position;toLightHouse.y=0;toLightHouse.Normalize();
        // Kind ids from the catalog select each kind's placement ring (near–far), box height and
        // box width. Kind 7, for example, gets 65–100, height 16 and width 155.
        float near=kind==1?230:kind==2?340:kind==7?65:kind==0?280:kind==5?75:kind==4||kind==3?65:100;float far=kind==1?320:kind==2?470:kind==7?100:kind==0?370:kind==5?115:kind==4?110:kind==3?100:155;
        float height=kind==1?140:kind==2?570:kind==7?16:kind==3?16:kind==0?230:50,boxS=kind==1?390:kind==2?300:kind==7?155:kind==6?155:kind==0?350:110;
        // The waterspout box height follows the cloud base: a bottom altitude of 1000 gives 1040.
        if(kind==2&&CinematicEnvironment.Active.Atmosphere.profile.TryGet(out VolumetricClouds cloudsRule))height=cloudsRule.bottomAltitude.value*1.02f+20;
        Vector3 candidate=toLightHouse*((near+far)*.5f);
        if(!centered&&!SeaPlacement.TryFind(Session.Player.View,toLightHouse,near,far,new Vector3(boxS,height,boxS),height*.5f,out candidate))return null;
        // Placement also requires SeaPlacement.OutsideView to accept the predicted bounds with a
        // margin of 12.
        if(!centered&&!SeaPlacement.OutsideView(Session.Player.View,new Bounds(candidate+Vector3.up*height*.5f,new Vector3(boxS,height,boxS)),12f))return null;
        Effects[kind].Show(candidate,Quaternion.LookRotation(-candidate.normalized));
        // Repeats the check against the real renderer bounds after Show, hiding the effect again
        // if it fails.
        if(!centered&&!SeaPlacement.OutsideView(Session.Player.View,Effects[kind].GetComponent<MeshRenderer>().bounds,12f)){Effects[kind].Hide();return null;}
        LastKind=kind;lastUsed[kind]=Time.time;SpawnCount++;
        return Effects[kind];
    }
    /// <summary>
    /// Cycles through 0..Effects.Length-1, plus the ghost index only when Ghost is assigned.
    /// </summary>
    int preview=-1;
    public void PreviewNext()
    {
        if(Session.Running)return;
        Automatic=false;Clear();
        preview=(preview+1)%(Effects.Length+(Ghost?1:0));
        if(Session.Director.Encounter)Session.Director.Encounter.StopPreview();
        Session.Director.FreezePreview=false;CinematicEnvironment env=CinematicEnvironment.Active;
        // Kind 2 is previewed in a storm at 17.5, because its catalog weight in clear weather is
        // 0. Every other kind is shown clear at 21.5, which satisfies the night-only entries.
        env.SetWeather(preview==2?CoastalWeather.Storm:CoastalWeather.Clear,true);
        env.SetHour(preview==2?17.5f:21.5f);env.AdvanceTime=false;
        if(preview==Effects.Length)
        {
            SpawnGhost(true);
            Session.Player.Teleport(Session.Observation.position,Ghost.Focus);
            Session.Notify("Небесный призрачный корабль · 240 очков · F5 — следующее явление");
            return;
        }
        ObservationVfx effect=Spawn(preview,true);
        Session.Player.Teleport(Session.Observation.position,effect.Focus);
        Session.Notify(effect.Definition.Name+" · "+effect.Definition.Points+" очков · F5 — следующее явление");
    }
    /// <summary>
    /// Appends without clearing result and never includes the ghost.
    /// </summary>
    public void CollectVisible(Camera camera,List<ObservationVfx> result)
    {if(Effects!=null)foreach(ObservationVfx effect in Effects)if(effect.VisibleIn(camera))result.Add(effect);}
    /// <summary>
    /// Time each kind last spawned, indexed like Showing; see Awake for its extra slot.
    /// </summary>
    float[] lastUsed;
}
}
