/*
 * Runs a day-based lighthouse keeper loop. A run starts with fuel and a lamp timer, fuel drains
 * once a preparation countdown ends, and the run ends when fuel runs out or the lamp stays dark
 * too long. The player pumps a lever to repair the lamp, takes up to five photos a day priced from
 * every subject in view, and sleeps to turn confirmed points into fuel before the next day. Update
 * advances the simulation, LateUpdate raises change events only when watched values differ, and
 * coroutines handle the screenshot readback and the sleep fade. Shot textures can sit in both
 * Shots and BestShots, so each list destroys an image only when the other no longer holds it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LighthouseGame
{
    /// <summary>
    /// One photo of the day's roll. Price is the sum of all subject prices, Repeat is how many
    /// times the main key had been shot before, and Sent marks it as already added to Confirmed by
    /// Report.
    /// </summary>
    [System.Serializable] public class BlockoutShot
    {
        public string Label, Key; public int Price, Repeat, LightningBonus, LightningStrikeId; public bool Sent; public Texture2D Image;
        /// <summary>
        /// Subjects appear in the order Capture found them, each with its price after repeat
        /// halving.
        /// </summary>
        public List<PhotoSubject> Subjects = new List<PhotoSubject>();
    }

    /// <summary>A single specific subject represented by a photo.</summary>
    [System.Serializable] public class PhotoSubject
    {
        public string Key, Label;
        public int Price;
    }

    public class BlockoutSession : MonoBehaviour
    {
        /// <summary>
        /// Holds lever position, completed strokes and progress for the current repair; it is reset
        /// when a repair starts and when it ends.
        /// </summary>
        readonly BeaconPumpStroke _lampPump = new BeaconPumpStroke();
        /// <summary>
        /// Hash of the rounded HUD values from the last LateUpdate; StateChanged fires only when
        /// the new hash differs.
        /// </summary>
        private int _presentationHash;
        private Vector2 _lastEffects;
        private float _lastLampRepairProgress;
        private BeaconRepairMechanism _lampMechanism;
        public event System.Action RunBegan, DayBegan, StateChanged, PhotosChanged, PhotoVisibilityChanged;
        public event System.Action EffectsChanged;
        public event System.Action LampRepairProgressChanged;
        public event System.Action<BlockoutShot, bool> PhotoCaptured;
        public event System.Action MenuRequested;
        public bool MenuOpen { get; internal set; }
        public KeeperRadio Radio { get; internal set; }
        public void RequestMenu() { MenuRequested?.Invoke(); }
        /// <summary>
        /// Maximum world distance between player and pump station, checked when a repair starts and
        /// again every frame while it runs.
        /// </summary>
        const float LampRepairReach = 4.2f;
        const int PhotoWidth = 1024;
        const int PhotoHeight = 576;
        public BlockoutPlayer Player; public BlockoutDirector Director; public ObservationDirector Observations;
        [SerializeField] private KeeperSoundscape _soundscape;
        public Transform Observation, SeaEvent;
        public List<BlockoutShot> Shots = new List<BlockoutShot>();
        public readonly List<BlockoutShot> BestShots = new List<BlockoutShot>();
        public bool Running, GameOver, HelpVisible = true, Sleeping, Storm;
        public int Day = 1, Score, Confirmed, PaidHundreds, Best;
        /// <summary>
        /// Fuel drops by one per second of game time once Preparation reaches zero, so the starting
        /// 120 gives two minutes. Lamp and Darkness are advanced by BeaconMaintenance.Tick through
        /// ref.
        /// </summary>
        public float Fuel = 120, Lamp = 60, Preparation = 15, NightTime, Darkness, BusyUntil, Fade, Flash, MessageUntil;
        /// <summary>
        /// 20 × 1.1^(Day−1), floored: day 1 costs 20, day 2 costs 22, day 3 costs 24 (24.2), day 5
        /// costs 29 (29.28).
        /// </summary>
        public int SleepFuelCost { get { return Mathf.FloorToInt(20f*Mathf.Pow(1.1f, Mathf.Max(0,Day-1))); } }
        public float StartFuel = 120f, LampInterval = 60f;
        /// <summary>
        /// Ending timeline in unscaled seconds: the beam fades over 3 s, darkness holds 2.5 s, then
        /// the result fades in over 0.8 s, so ResultReady turns true at 5.5 s.
        /// </summary>
        const float LastBeamSeconds = 3f, DarkPauseSeconds = 2.5f, ResultFadeSeconds = 0.8f;
        public float EndingElapsed { get { return GameOver ? Mathf.Max(0f, Time.unscaledTime - _endingStarted) : 0f; } }
        public float EndingLight { get { return GameOver ? 1f-Mathf.SmoothStep(0f,1f,EndingElapsed/LastBeamSeconds) : 1f; } }
        public bool ResultReady { get { return GameOver && EndingElapsed >= LastBeamSeconds + DarkPauseSeconds; } }
        public float ResultOpacity { get { return ResultReady ? Mathf.SmoothStep(0f,1f,(EndingElapsed-LastBeamSeconds-DarkPauseSeconds)/ResultFadeSeconds) : 0f; } }
        public string Message = "Свободный осмотр. F2 — погода, F3 — время суток.";
        public string EndReason { get; private set; } = "";
        float _endingStarted; bool _resultWasReady; Coroutine _work;
        /// <summary>
        /// Counts shots per subject key for the current day; Price halves once per prior count.
        /// Sleep and BeginRun clear it.
        /// </summary>
        readonly Dictionary<string,int> repeats = new Dictionary<string,int>(); System.Random random;
        CoastalGull[] _gulls;
        WeepingGirlEncounter _weepingGirl;
        LeviathanEncounter _leviathan;

        private void Awake()
        {
            random = new System.Random();
            // The best score lives in PlayerPrefs under this key and is written back in EndRun.
            Best = UnityEngine.PlayerPrefs.GetInt("Lighthouse.Blockout.Best", 0);
            // Inactive objects are included, but the lookup happens only once, so objects created
            // later are never checked.
            _gulls = FindObjectsByType<CoastalGull>(FindObjectsInactive.Include);
            _weepingGirl = FindAnyObjectByType<WeepingGirlEncounter>(FindObjectsInactive.Include);
            _leviathan = FindAnyObjectByType<LeviathanEncounter>(FindObjectsInactive.Include);
        }
        /// <summary>
        /// Sums today's shot prices whether or not they have been reported.
        /// </summary>
        public int DayScore { get { int total=0; foreach(BlockoutShot shot in Shots) total+=shot.Price; return total; } }
        public bool IsTutorialDay { get { return Running && Day == 1; } }
        /// <summary>
        /// True outside a run (free inspection) and from day 2 on.
        /// </summary>
        public bool SpecialEventsUnlocked { get { return !Running || Day >= 2; } }
        public const int MaximumActiveEvents = 3;
        /// <summary>
        /// Adds observation and director events, plus one each for a slot-occupying weeping girl, a
        /// showing leviathan and active lightning; CanStartEvent compares the total with
        /// MaximumActiveEvents.
        /// </summary>
        public int ActiveEventCount {
            get {
                int count = Observations ? Observations.ActiveCount : 0;
                if (Director) count += Director.ActiveEventCount;
                if (_weepingGirl && _weepingGirl.OccupiesEventSlot) count++;
                if (_leviathan && _leviathan.Showing) count++;
                CinematicEnvironment environment = CinematicEnvironment.Active;
                if (environment && environment.LightningActive) count++;
                return count;
            }
        }
        public bool CanStartEvent { get { return !Running || (SpecialEventsUnlocked && !GameOver && !Sleeping && Preparation <= 0f && ActiveEventCount < MaximumActiveEvents); } }
        /// <summary>
        /// Ten per full hundred of Score not yet paid out: Score 350 with PaidHundreds 1 gives 10 ×
        /// (3 − 1) = 20. Sleep pays from Confirmed instead.
        /// </summary>
        public int Bonus { get { return 10*Mathf.Max(0,Score/100-PaidHundreds); } }
        public bool IsRepairingLamp { get; private set; }
        public BlockoutInteractable RepairStation { get; private set; }
        public BeaconRepairMechanism RepairMechanism { get { return _lampMechanism; } }
        public float LampLeverPosition { get { return _lampPump.Position; } }
        public int LampPumpCount { get { return _lampPump.CompletedStrokes; } }
        public float LampRepairProgress { get { return IsRepairingLamp ? _lampPump.Progress : 0f; } }
        public float LampWarningRemaining { get { return Mathf.Max(0f,BeaconMaintenance.WarningSeconds-Darkness); } }
        public bool LampNeedsRepair { get { return Running && !GameOver && Lamp <= 0f; } }
        /// <summary>
        /// Covers an active repair and the two-second window after each shutter press.
        /// </summary>
        public bool Busy { get { return IsRepairingLamp || Time.time < BusyUntil; } }

        /// <summary>
        /// The message lasts 5 seconds; LateUpdate hashes whether it is still showing, so
        /// StateChanged fires again when it expires.
        /// </summary>
        public void Notify(string value){Message=value;MessageUntil=Time.time+5f;StateChanged?.Invoke();}
        public void BeginRun()
        {
            // Stops any pending capture and sleep coroutine; pendingPhotos is zeroed alongside so
            // TakingPhoto starts false.
            StopAllCoroutines();
            // Between these two clears, every image held by either list is destroyed exactly once,
            // whichever list held it.
            pendingPhotos = 0; ClearBestShots(); ClearShots(); repeats.Clear(); ClearLampRepair(false); Running=true; GameOver=false; Sleeping=false;Fuel=StartFuel;Lamp=LampInterval;Player.RefreshCameraModel(); PhotoVisibilityChanged?.Invoke();
            EndReason = ""; _resultWasReady = false; Darkness=0;Preparation=15;Day=1; Score=Confirmed=PaidHundreds=0;NightTime=0;BusyUntil=0;Fade=0;RunBegan?.Invoke();
            if(CinematicEnvironment.Active && CinematicEnvironment.Active.Bolt) CinematicEnvironment.Active.Bolt.Clear();
            // The director's day flag is true with 65 % chance. The player is placed at the
            // observation point facing a spot 3 units above the sea event.
            if(Observations) Observations.Automatic=true;Storm=false; if(CinematicEnvironment.Active) CinematicEnvironment.Active.BeginDay(Day); Director.BeginDay(random.NextDouble()<.65); HelpVisible=false;Player.Teleport(Observation.position,SeaEvent.position+Vector3.up*3); Player.LockCursor(true);Message=string.Empty;MessageUntil=0;StateChanged?.Invoke();
        }
        /// <summary>
        /// With an active environment this cycles its weather; otherwise it flips Storm. The
        /// director restarts its day with true in both cases.
        /// </summary>
        public void TogglePreviewWeather(){if(CinematicEnvironment.Active){CinematicEnvironment.Active.NextWeather();Director.BeginDay(true);return;}Storm=!Storm;Director.BeginDay(true);Notify(Storm?"Шторм и кракен.":"Спокойная вода и корабль.");}
        void Update()
        {
            // Fade, result readiness and flash decay run before the run checks, so the ending
            // sequence keeps animating after GameOver.
            if(MenuOpen) return;
            if(GameOver){Fade=1f-EndingLight;}
            if(ResultReady && !_resultWasReady){_resultWasReady=true;StateChanged?.Invoke();}
            // Flash falls at 5 per second, so the 0.7 set after a photo clears in 0.14 s.
            Flash=Mathf.MoveTowards(Flash,0,Time.deltaTime*5);if(!Running||GameOver||Sleeping)return;
            // The whole preparation countdown passes before any fuel or lamp time is spent.
            if(Preparation>0){Preparation=Mathf.Max(0,Preparation-Time.deltaTime);return;}
            NightTime+=Time.deltaTime;Fuel=Mathf.Max(0,Fuel-Time.deltaTime);
            if(Fuel<=0){EndRun("Топливо кончилось. Маяк погас.");return;}
            // Checked before Tick so a repair broken this frame by distance is not passed to it as
            // repairing.
            bool repairing=AdvanceLampRepair();
            BeaconMaintenance.Tick(ref Lamp,ref Darkness,Time.deltaTime,repairing);
            if(Darkness>=BeaconMaintenance.WarningSeconds)EndRun("Не успели починить маяк.");
        }

        void LateUpdate()
        {
            // While repairing, the mechanism shows pump progress; otherwise it shows 1 for a lit
            // lamp and 0 for a dark one. _lampMechanism survives ClearLampRepair, so it keeps
            // being presented after a repair ends.
            if(_lampMechanism)_lampMechanism.Present(_lampPump.Position,IsRepairingLamp?_lampPump.Progress:(Lamp>0f?1f:0f),IsRepairingLamp&&!MenuOpen&&!GameOver);

            // Values are rounded up to whole seconds so the hash changes about once a second
            // instead of every frame.
            int presentation=System.HashCode.Combine(Mathf.CeilToInt(Fuel),Score,GameOver,Running,Mathf.CeilToInt(Preparation),Mathf.CeilToInt(Mathf.Max(0f,BusyUntil-Time.time)),LampNeedsRepair?Mathf.CeilToInt(LampWarningRemaining):0,Time.time<MessageUntil);
            if(presentation!=_presentationHash)
            {
                _presentationHash=presentation;
                StateChanged?.Invoke();
            }

            float progress=LampRepairProgress;
            if(progress!=_lastLampRepairProgress)
            {
                _lastLampRepairProgress=progress;
                LampRepairProgressChanged?.Invoke();
            }

            // Post-processing reads these two values every rendered frame. Notify
            // listeners only when one of them changes.
            Vector2 effects=new Vector2(Fade,Flash);
            // Fade and Flash are compared as a pair, so one event covers a change in either.
            if(effects!=_lastEffects)
            {
                _lastEffects=effects;
                EffectsChanged?.Invoke();
            }
        }

        public void EndRun(string reason)
        {
            // Only the first call in a run takes effect, so the first reason is the one kept.
            if(!Running||GameOver)return;
            // Only the sleep coroutine is stopped; capture coroutines run on and still rank shots
            // that sampled an active run.
            EndReason=reason; _endingStarted = Time.unscaledTime; _resultWasReady = false; GameOver=true;if(_work!=null)StopCoroutine(_work);
            Sleeping=false; Fade=0; BusyUntil=0;ClearLampRepair(false);Best=Mathf.Max(Best,Score);UnityEngine.PlayerPrefs.SetInt("Lighthouse.Blockout.Best",Best);UnityEngine.PlayerPrefs.Save();Player.CloseInspection();Radio?.CloseControls();Player.LockCursor(false);Notify(reason);
        }
        /// <summary>
        /// basePrice × 0.5^count, floored. Base 100 gives 100, 50, 25, then 12 (12.5); an unseen
        /// key counts as zero.
        /// </summary>
        public int Price(string key,int basePrice){int count;return Mathf.FloorToInt(basePrice*Mathf.Pow(.5f,repeats.TryGetValue(key,out count)?count:0));}
        public void Capture()
        {
            if(MenuOpen||!Player||!Player.CameraEquipped||!Player.IsAiming)return;
            // Camera use must be impossible anywhere that the prompt is unavailable.
            if(GameOver||Busy||Sleeping||Player.EncounterControlLocked||(Radio&&Radio.ControlsOpen))return;
            // Five frames a day; Shots empties only on sleep or a new run.
            if(Shots.Count>=5){Notify("Все 5 кадров использованы. Можно идти спать или продолжить наблюдение.");return;}
            // count is read before repeats is incremented, so Repeat and the price both use
            // earlier shots only. The director's key is counted even when its base price is zero.
            string key;string label;int basePrice;Director.PhotoTarget(Player.View,out key,out label,out basePrice);int count;count=repeats.TryGetValue(key,out count)?count:0;int price=Price(key,basePrice);
            List<PhotoSubject> subjects = new List<PhotoSubject>();
            // A zero-priced main target adds no subject, though its key stays the shot key unless
            // a later subject takes over.
            if(basePrice>0)subjects.Add(new PhotoSubject{Key=key,Label=label,Price=price});
            repeats[key]=count+1;
            // Automatic observations are separate from the main ship event, so they
            // can be shot with the lighthouse, seagulls, or other targets at the same time.
            if(Observations)
            {
                List<ObservationVfx> observed=new List<ObservationVfx>();
                Observations.CollectVisible(Player.View,observed);
                // Each visible observation is priced and counted on its own; when the main target
                // was worthless, the first observation takes over key and label and later ones are
                // appended.
                foreach(ObservationVfx observation in observed)
                {
                    string observationKey=observation.Definition.Key;int observationBonus=Price(observationKey,observation.Definition.Points);
                    int observationCount;repeats[observationKey]=(repeats.TryGetValue(observationKey,out observationCount)?observationCount:0)+1;
                    subjects.Add(new PhotoSubject{Key=observationKey,Label=observation.Definition.Name,Price=observationBonus});
                    if(basePrice==0&&subjects.Count==1){key=observationKey;label=observation.Definition.Name;}else label+=" + "+observation.Definition.Name;
                    price+=observationBonus;observation.HoldForPhoto();
                }
            }
            LightningBolt bolt=CinematicEnvironment.Active?CinematicEnvironment.Active.Bolt:null;
            SkyGhostShip ghost=Observations?Observations.Ghost:null;
            // Same pattern for the ghost ship, which becomes the key only when nothing else was
            // found.
            if(ghost&&ghost.VisibleIn(Player.View)){
                int ghostBonus=Price("ghostship",SkyGhostShip.Points);
                int ghostCount;repeats["ghostship"]=(repeats.TryGetValue("ghostship",out ghostCount)?ghostCount:0)+1;
                label=subjects.Count>0?label+" + призрачный корабль":"Небесный призрачный корабль";
                if(subjects.Count==0)key="ghostship";
                subjects.Add(new PhotoSubject{Key="ghostship",Label="Небесный призрачный корабль",Price=ghostBonus});
                price+=ghostBonus;ghost.HoldForPhoto();}
            // Gulls score at most once per photo: the first visible gull adds the bonus and the
            // loop stops.
            foreach(CoastalGull gull in _gulls)
            {
                if(gull && gull.VisibleIn(Player.View))
                {
                    AddPhotoBonus(subjects,ref key,ref label,ref price,"gulls","Чайки",CoastalGull.PhotoPoints);
                    gull.HoldForPhoto();
                    break;
                }
            }
            // Unlike the seagull's abstract score condition, the girl ghost is a
            // concrete target which must be seen through the camera viewport.
            if(_weepingGirl && _weepingGirl.VisibleIn(Player.View))
            {
                AddPhotoBonus(subjects,ref key,ref label,ref price,"weeping-girl","Дух плачущей девочки",WeepingGirlEncounter.PhotoPoints);
            }
            // Same concrete-target rule as the girl: only count the leap if the
            // creature is actually in frame when the shutter fires.
            if(_leviathan && _leviathan.VisibleIn(Player.View))
            {
                AddPhotoBonus(subjects,ref key,ref label,ref price,"leviathan","Прыжок левиафана",LeviathanEncounter.PhotoPoints);
                _leviathan.HoldForPhoto();
            }
            // Lightning is also stored separately on the shot, with the strike id, so its bonus
            // and strike can be told apart from the total.
            int lightningBonus=0;
            int lightningStrike=0;
            if(bolt && bolt.VisibleIn(Player.View))
            {
                lightningBonus=Price("lightning",bolt.PhotoBonus);
                lightningStrike=bolt.StrikeId;
                int lightningCount;repeats["lightning"]=(repeats.TryGetValue("lightning",out lightningCount)?lightningCount:0)+1;
                bolt.HoldForPhoto();
                price+=lightningBonus;
                label=subjects.Count>0?label+" + молния":"Молния";
                subjects.Add(new PhotoSubject{Key="lightning",Label="Молния",Price=lightningBonus});
            }
            // The texture is allocated now at 1024×576 RGB24 without mipmaps; TakeImage fills its
            // pixels after the frame renders.
            var shot=new BlockoutShot{Key=key,Label=label,Repeat=count,Price=price,Subjects=subjects,LightningBonus=lightningBonus,LightningStrikeId=lightningStrike,
                Image=new Texture2D(PhotoWidth,PhotoHeight,TextureFormat.RGB24,false)};
            Shots.Add(shot);
            // Report runs right away, so the new shot is marked Sent and added to Confirmed at
            // once. BusyUntil blocks further shots and stations for two seconds.
            Score+=price;Report();if(_soundscape)_soundscape.PhotoTaken();StartCoroutine(TakeImage(shot));Player.ShutterKick();BusyUntil=Time.time+2f;Notify($"{label}: +{price} очк.{(lightningBonus>0?$" (молния +{lightningBonus})":"")} Осталось кадров: {5-Shots.Count}");
        }

        /// <summary>
        /// Prices the subject with the earlier repeat count, then counts it; the first subject sets
        /// key and label, later ones are appended with " + ".
        /// </summary>
        void AddPhotoBonus(List<PhotoSubject> subjects,ref string key,ref string label,ref int price,string bonusKey,string bonusLabel,int basePrice)
        {
            int bonus=Price(bonusKey,basePrice);
            int bonusCount;repeats[bonusKey]=(repeats.TryGetValue(bonusKey,out bonusCount)?bonusCount:0)+1;
            if(subjects.Count==0){key=bonusKey;label=bonusLabel;}else label+=" + "+bonusLabel;
            subjects.Add(new PhotoSubject{Key=bonusKey,Label=bonusLabel,Price=bonus});
            price+=bonus;
        }

        public bool TakingPhoto { get { return pendingPhotos > 0; } }
        int pendingPhotos;
        /// <summary>
        /// Waits for the end of the frame so the full image is rendered, copies the screen into a
        /// temporary texture, scales it to 1024×576, then reads it into shot.Image. A screen that
        /// is not 16:9 is stretched to fit.
        /// </summary>
        IEnumerator TakeImage(BlockoutShot shot)
        {
            bool captured=false;
            // This is sampled before the first yield. A photo taken in the run is then ranked and
            // reported as saved even when the run ends while the frame is still being read.
            bool savedOnReport=Running&&!GameOver;
            pendingPhotos++;Player.RefreshCameraModel();PhotoVisibilityChanged?.Invoke();
            RenderTexture source=null,present=null,previous=null;
            try
            {
                yield return new WaitForEndOfFrame();
                // The image may have been destroyed by ClearShots meanwhile; finally still runs
                // with captured false, so the shot is neither ranked nor announced.
                if(!shot.Image)yield break;
                previous=RenderTexture.active;
                source=RenderTexture.GetTemporary(Screen.width,Screen.height,0,RenderTextureFormat.ARGB32,RenderTextureReadWrite.sRGB);
                present=RenderTexture.GetTemporary(PhotoWidth,PhotoHeight,0,RenderTextureFormat.ARGB32,RenderTextureReadWrite.sRGB);
                ScreenCapture.CaptureScreenshotIntoRenderTexture(source);
                // Where UV starts at the top, the blit flips vertically so ReadPixels gets an
                // upright image.
                if(SystemInfo.graphicsUVStartsAtTop)Graphics.Blit(source,present,new Vector2(1f,-1f),new Vector2(0f,1f));
                else Graphics.Blit(source,present);
                RenderTexture.active=present;
                shot.Image.ReadPixels(new Rect(0,0,PhotoWidth,PhotoHeight),0,0);
                shot.Image.Apply();
                captured=true;
            }
            finally
            {
                RenderTexture.active=previous;
                if(source)RenderTexture.ReleaseTemporary(source);
                if(present)RenderTexture.ReleaseTemporary(present);
                // Clamped so the counter never goes below zero.
                pendingPhotos=Mathf.Max(0,pendingPhotos-1);
                // The flash and refresh events fire even when the read failed.
                Flash=.7f;Player.RefreshCameraModel();PhotosChanged?.Invoke();PhotoVisibilityChanged?.Invoke();
                if(captured)
                {
                    if(savedOnReport)RememberBestShot(shot);
                    PhotoCaptured?.Invoke(shot,savedOnReport);
                }
            }
        }

        /// <summary>
        /// Lamp stations start an in-place pump repair, radio stations open radio controls, and
        /// others go to DoWork, which acts only on beds; a bed does nothing outside a run.
        /// </summary>
        public void Work(BlockoutInteractable station)
        {
            if(MenuOpen)return;
            if(!station || Busy || Sleeping || GameOver || Player.EncounterControlLocked)return;
            if(station.Kind==BlockoutInteractable.Station.Lamp)
            {
                // Repair is allowed only when the lamp is out, preparation is over and darkness
                // has not yet reached the limit.
                if(!LampNeedsRepair || Preparation>0 || Darkness>=BeaconMaintenance.WarningSeconds)return;
                if(Vector3.Distance(Player.transform.position,station.transform.position)>LampRepairReach)return;
                var mechanism=station.GetComponent<BeaconRepairMechanism>();
                if(!mechanism||!mechanism.Ready)return;
                RepairStation=station;_lampMechanism=mechanism;IsRepairingLamp=true;
                _lampPump.Reset();
                // IsRepairingLamp now keeps Busy true on its own, so the timer is cleared.
                BusyUntil=0;
                Player.BeginLampRepairView();
                Notify("Двигайте мышью влево-вправо — 5 подкачиваний. Esc — выйти.");
                return;
            }
            if(station.Kind==BlockoutInteractable.Station.Radio)
            {
                Radio?.RequestControls();
                return;
            }
            if(station.Kind==BlockoutInteractable.Station.Bed && !Running) return;
            _work=StartCoroutine(DoWork(station));
        }

        /// <summary>
        /// Returns whether a repair is still valid this frame and cancels it, with a message, as
        /// soon as any needed object is gone or the player walks out of reach.
        /// </summary>
        bool AdvanceLampRepair()
        {
            if(!IsRepairingLamp)return false;
            // A physical repair action is valid only while the player remains
            // close to that exact tap-pump handle.
            if(!RepairStation || !RepairStation.isActiveAndEnabled || !_lampMechanism || !_lampMechanism.isActiveAndEnabled || !Player || !Player.isActiveAndEnabled || Player.EncounterControlLocked || Vector3.Distance(Player.transform.position,RepairStation.transform.position)>LampRepairReach)
            {
                ClearLampRepair(false);
                Notify("Ремонт прерван: вернитесь к маяку.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Ignores input while paused or blocked. Move reports whether the lever changed anything;
        /// when all strokes are done, the lamp is refilled, darkness reset and the mechanism told
        /// it succeeded.
        /// </summary>
        public void MoveLampLever(float displacement,float seconds)
        {
            if(!IsRepairingLamp || MenuOpen || GameOver || Sleeping || !Player.InputEnabled || Time.timeScale<=0f)return;
            if(!_lampPump.Move(displacement,seconds))return;
            if(LampRepairProgressChanged!=null)LampRepairProgressChanged();
            if(!_lampPump.Complete)return;
            Lamp=LampInterval;Darkness=0;
            _lampMechanism.Finish(true);
            // true skips the failure Finish in ClearLampRepair, so the mechanism gets only the
            // success call.
            ClearLampRepair(true);
            Message="";MessageUntil=0;
        }

        public void CancelLampRepair()
        {
            if(!IsRepairingLamp)return;
            ClearLampRepair(false);
            Notify("Починка прервана.");
        }

        /// <summary>
        /// Without completed the mechanism is told the repair failed. RepairStation is dropped but
        /// _lampMechanism kept for LateUpdate, and the progress event fires so listeners see zero.
        /// </summary>
        void ClearLampRepair(bool completed=false)
        {
            if(_lampMechanism && !completed)_lampMechanism.Finish(false);
            IsRepairingLamp=false;RepairStation=null;_lampPump.Reset();BusyUntil=0;
            if(Player)Player.EndLampRepairView();
            if(LampRepairProgressChanged!=null)LampRepairProgressChanged();
        }

        /// <summary>
        /// Sleep sequence: fade out over 0.65 s of unscaled time, pay fuel, start the new day, hold
        /// 0.15 s, then fade back in. Every wait pauses while the menu is open.
        /// </summary>
        IEnumerator DoWork(BlockoutInteractable station)
        {
            if(station.Kind==BlockoutInteractable.Station.Bed)
            {
                Sleeping=true;Player.CloseInspection();Radio?.CloseControls();Radio?.Silence();station.Animate(1.45f);Player.RefreshCameraModel();PhotoVisibilityChanged?.Invoke();
                float elapsed=0;while(elapsed<.65f){while(MenuOpen)yield return null;elapsed+=Time.unscaledDeltaTime;Fade=Mathf.SmoothStep(0,1,elapsed/.65f);yield return null;}
                while(MenuOpen)yield return null;Fade=1f;
                yield return null;
                while(MenuOpen)yield return null;Report();int bonus=10*Mathf.Max(0,Confirmed/100-PaidHundreds);PaidHundreds=Confirmed/100;int sleepCost=SleepFuelCost;Fuel=Mathf.Max(0,Fuel+bonus-sleepCost);
                if(Fuel<=0){EndRun("Топливо кончилось. Маяк погас.");yield break;}
                // Clearing repeats resets subject prices for the new day, and Preparation 0
                // resumes fuel drain right after waking.
                ClearShots();repeats.Clear();Day++;NightTime=0;Preparation=0;if(CinematicEnvironment.Active) CinematicEnvironment.Active.BeginDay(Day); else Storm=random.NextDouble()<.45;Director.BeginDay(random.NextDouble()<.65);DayBegan?.Invoke();
                elapsed=0;while(elapsed<.15f){yield return null;elapsed+=MenuOpen?0f:Time.unscaledDeltaTime;}
                elapsed=0;while(elapsed<.65f){while(MenuOpen)yield return null;elapsed+=Time.unscaledDeltaTime;Fade=1-Mathf.SmoothStep(0,1,elapsed/.65f);yield return null;}
                while(MenuOpen)yield return null;Sleeping=false;Fade=0;BusyUntil=0;Player.RefreshCameraModel();PhotoVisibilityChanged?.Invoke();Notify("День "+Day+". Топливо: остаток + "+bonus+" секунд, сон − "+sleepCost+" секунд.");
            }
        }

        void Report()
        {
            // Adds each unsent shot's price to Confirmed once, using Sent to avoid counting it
            // twice.
            foreach(BlockoutShot shot in Shots)if(!shot.Sent){shot.Sent=true;Confirmed+=shot.Price;}PhotosChanged?.Invoke();
        }

        void ClearShots()
        {
            // Images still ranked in BestShots are kept for the result screen.
            foreach(BlockoutShot shot in Shots)if(shot.Image&&!BestShots.Contains(shot))Destroy(shot.Image);Shots.Clear();PhotosChanged?.Invoke();
        }

        void RememberBestShot(BlockoutShot shot)
        {
            // Inserted before the first cheaper shot, so the list stays in descending order with
            // ties after older shots. For 80, 50, 30 plus a new 50 it goes at index 2, and 30 is
            // dropped.
            int insertAt=BestShots.FindIndex(existing=>existing.Price<shot.Price);
            if(insertAt<0)insertAt=BestShots.Count;BestShots.Insert(insertAt,shot);
            if(BestShots.Count<=3)return;
            BlockoutShot removed=BestShots[3];BestShots.RemoveAt(3);
            // A dropped shot still in today's roll keeps its image; ClearShots destroys it later.
            if(!Shots.Contains(removed)&&removed.Image)Destroy(removed.Image);
        }

        void ClearBestShots()
        {
            foreach(BlockoutShot shot in BestShots)if(!Shots.Contains(shot)&&shot.Image)Destroy(shot.Image);BestShots.Clear();
        }

        void OnDisable()
        {
            // Ends any active repair so the mechanism and player view do not stay in repair mode
            // while disabled.
            ClearLampRepair(false);
        }

        void OnDestroy()
        {
            // Best shots are cleared first, then the roll; together they destroy every remaining
            // image once.
            ClearBestShots();ClearShots();
        }
    }
}
