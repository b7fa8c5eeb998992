/*
 * Builds and runs a UI Toolkit heads-up display for a BlockoutSession and its player. OnEnable
 * creates runtime panel settings, clones the HUD layout and builds five photo slots. It then wires
 * buttons, tooltips and keys, and subscribes the Render methods to session, player and
 * interface-scale events; OnDisable undoes all of it. Each Render method reads Session and Player
 * state and sets labels, display and CSS classes. RenderState also drives the game-over, aim,
 * object and visibility renders. Slot drag-and-drop shares the _dragFrom, _pointerId, _dropSlot
 * and _captor fields across Begin, Move, End and CancelDrag. ResizeHud scales the HUD and the
 * result sheet from the root size and the user's interface scale.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.TextCore.Text;
using UnityEngine.UIElements;

namespace LighthouseGame
{
    /// <summary>
    /// Order 100 makes this component's event functions run after components left at the default
    /// order of 0.
    /// </summary>
    [DefaultExecutionOrder(100)]
    public class BlockoutHUD : MonoBehaviour
    {
        /// <summary>
        /// A fixed culture makes N0 group digits the same way on every machine locale, e.g. 1234567
        /// becomes "1 234 567" with that culture's group separator.
        /// </summary>
        static readonly CultureInfo ResultCulture = CultureInfo.GetCultureInfo("ru-RU");
        VisualElement _gameOver,_endSheet,_endStats,_endActions;
        Label _endTitle,_endReason,_endScore,_endBest;
        Button _endRestart,_endMenu;
        /// <summary>
        /// The ResultReady value last applied; RenderGameOver compares against it so the entry and
        /// exit work runs once per change, not on every render.
        /// </summary>
        bool _gameOverShown;
        /// <summary>
        /// The last positive viewport size given to ResizeGameOver; ScaleResult and RenderGameOver
        /// reuse it because they receive no size of their own.
        /// </summary>
        Vector2 _endViewport;
        VisualElement _resultViewer;Button _resultPhotoReturn;
        public BlockoutSession Session;
        UIDocument _document;PanelSettings _panel;Font _font;VisualElement _root,_hud,_tooltip;
        public VisualElement Root => _root;
        BlockoutPlayer Player => Session.Player;
        /// <summary>
        /// Sized to five to match the hard-coded 5 in the slot loops, the swap wrap-around and the
        /// exposure count.
        /// </summary>
        readonly VisualElement[] _slots=new VisualElement[5];
        /// <summary>
        /// A value of -1 in _dragFrom means no drag is active; -1 in _dropSlot means no slot is
        /// under the pointer.
        /// </summary>
        int _dragFrom=-1,_pointerId,_dropSlot=-1;bool _dragMoved;
        /// <summary>
        /// _hudScale is the full scale applied to #hud, reused to scale the drag threshold in
        /// screen pixels.
        /// </summary>
        Vector2 _dragStart;VisualElement _captor,_tipTarget;float _hudScale=1;

        void OnEnable()
        {
            // Player reads through Session, so a session must be found here before the slot
            // callbacks and subscriptions below use it.
            if(!Session)Session=FindAnyObjectByType<BlockoutSession>();
            _document=GetComponent<UIDocument>();if(!_document)_document=gameObject.AddComponent<UIDocument>();
            // A new panel is created on each enable and destroyed in OnDisable. Constant pixel
            // size leaves all scaling to ResizeHud. Sort order 10 draws it above panels with a
            // lower order.
            _panel=ScriptableObject.CreateInstance<PanelSettings>();_panel.name="Keeper HUD runtime panel";_panel.scaleMode=PanelScaleMode.ConstantPixelSize;_panel.sortingOrder=10;
            _panel.themeStyleSheet=Resources.Load<ThemeStyleSheet>("KeeperUI/Theme");
            _document.panelSettings=_panel;_document.enabled=true;_root=_document.rootVisualElement;
            _root.pickingMode=PickingMode.Ignore;_root.styleSheets.Add(Resources.Load<StyleSheet>("KeeperUI/Hud"));
            // The name queries below depend on this cloned tree being present under _root.
            Resources.Load<VisualTreeAsset>("KeeperUI/Hud").CloneTree(_root);
            _cameraBlink=_root.Q("camera-blink");
            var font=Resources.Load<FontAsset>("KeeperMenu/Fonts/CommissionerSDF");
            // An SDF font asset is preferred; otherwise a dynamic OS font is made and kept in
            // _font so OnDisable can destroy it.
            if(font)_root.style.unityFontDefinition=FontDefinition.FromSDFFont(font);
            else{_font=Font.CreateDynamicFontFromOSFont(new[]{"Segoe UI","Arial"},16);_root.style.unityFontDefinition=FontDefinition.FromFont(_font);}
            _hud=_root.Q("hud");_tooltip=_root.Q("tooltip");_tooltip.RegisterCallback<GeometryChangedEvent>(OnTipGeometryChanged);
            // Each Image named "icon-x" loads Icons/x; name[5..] strips the five-character prefix.
            // For example "icon-prev" gives "prev", which maps to the shared "chevron" texture.
            _root.Query<Image>().ForEach(img=>{if(!img.name.StartsWith("icon-"))return;var n=img.name[5..];img.image=Icon(n is "prev" or "next" ? "chevron" : n);});
            var slot=Resources.Load<VisualTreeAsset>("KeeperUI/PhotoSlot");
            for(int i=0;i<5;i++)
            {
                // index copies the loop variable so each closure keeps its own slot number.
                // Without it, every closure would see the final value 5.
                int index=i;var box=slot.CloneTree();box.AddToClassList("slot-container");_root.Q("slots").Add(box);var v=box.Q("photo-slot");v.name="slot-"+(i+1);_slots[i]=v;
                v.Q<Label>("number").text=(i+1).ToString();v.Q<Image>("empty-icon").image=Icon("photo");v.Q<Image>("sent").image=Icon("check");v.Q<Image>("photo").scaleMode=ScaleMode.ScaleAndCrop;
                // Losing capture and pointer cancel both reset the drag, so a capture taken away
                // elsewhere never leaves a drag half-finished.
                v.RegisterCallback<PointerDownEvent>(e=>BeginDrag(e,index));v.RegisterCallback<PointerMoveEvent>(MoveDrag);v.RegisterCallback<PointerUpEvent>(EndDrag);
                v.RegisterCallback<PointerCaptureOutEvent>(_=>CancelDrag());v.RegisterCallback<PointerCancelEvent>(_=>CancelDrag());
                v.RegisterCallback<PointerEnterEvent>(_=>ShowPhotoTip(index,v));v.RegisterCallback<PointerLeaveEvent>(_=>HideTip());
                // Shift plus an arrow swaps with the neighbour and wraps. Left adds 4 mod 5, which
                // is the same as -1, so slot 0 goes to 4; right from 4 goes to 0. Focus moves with
                // the photo to the target slot.
                v.RegisterCallback<KeyDownEvent>(e=>{if(e.shiftKey&&(e.keyCode==KeyCode.LeftArrow||e.keyCode==KeyCode.RightArrow)){int target=(index+(e.keyCode==KeyCode.LeftArrow?4:1))%5;Player.SwapPhotos(index,target);_slots[target].Focus();e.StopPropagation();}});
            }
            Bind("torch-button",Player.ToggleFlashlight);Bind("camera-button",Player.ToggleCamera);Bind("clean-button",Player.ToggleUI);Bind("held",Player.OpenInspection);
            Bind("object-action",Player.Interact);Bind("door",Player.Interact);Bind("inspect-close",Player.CloseInspection);
            Bind("inspect-prev",()=>Player.CyclePhoto(-1));Bind("inspect-next",()=>Player.CyclePhoto(1));
            InitializeGameOver();
            // Only presses whose target is the inspector backdrop itself close inspection; presses
            // on its children have other targets.
            _root.Q("inspector").RegisterCallback<PointerDownEvent>(e=>{if(e.target==_root.Q("inspector"))Player.CloseInspection();});
            // TrickleDown lets OnKeyDown see keys before the focused element does, so game-over
            // handling and the Escape and Tab stops act first.
            _root.RegisterCallback<KeyDownEvent>(OnKeyDown,TrickleDown.TrickleDown);_root.RegisterCallback<WheelEvent>(OnWheel);
            _root.RegisterCallback<GeometryChangedEvent>(OnGeometryChanged);
            var shade=_root.Q("shade");shade.generateVisualContent+=DrawShade;
            Tip("torch-button","Фонарь","Освещает предметы перед вами. Работает и с камерой в руках.","Q  Включить / выключить");
            Tip("camera-button","Камера","На день — пять кадров. Стоимость фиксируется при съёмке.","E  Достать / убрать · ПКМ  Прицелиться · ЛКМ  Сфотографировать");
            Tip("clean-button","Чистый вид","Скрывает только интерфейс. Можно продолжать снимать и взаимодействовать.","Tab  Скрыть / вернуть UI");
            Tip("fuel-stat","Топливо","Остаток переходит на следующий день. За каждые новые 100 очков после сна — ещё 10 секунд.","Расход начинается после подготовки");
            Tip("score-stat","Счёт вахты","Сумма стоимости всех снимков за забег. Повторная съёмка категории даёт половину предыдущей цены.","Снимки подтверждаются автоматически");
            Tip("held","Рассмотреть фотографию","Откройте снимок крупно. Колесо и стрелки переключают имеющиеся фотографии.","ЛКМ  Рассмотреть · 1–5  Выбрать");
            // Each subscription here is removed in OnDisable.
            Session.StateChanged+=RenderState;Session.PhotosChanged+=RenderPhotos;Session.PhotoVisibilityChanged+=RenderVisibility;Session.EffectsChanged+=RenderEffects;Session.LampRepairProgressChanged+=RenderRepairProgress;Player.PresentationChanged+=RenderPresentation;
            MenuSettings.InterfaceScaleChanged+=RefreshInterfaceScale;
            Session.HelpVisible=false;
            // The first render happens here so the HUD matches the current state before any event
            // fires.
            RenderState();RenderPhotos();RenderPresentation();RenderEffects();HideTip();
        }
        void OnDisable()
        {
            // The static event would otherwise keep a delegate to this component after it is
            // disabled.
            MenuSettings.InterfaceScaleChanged-=RefreshInterfaceScale;
            ReleaseGameOver();
            CancelDrag();
            if(Session){Session.StateChanged-=RenderState;Session.PhotosChanged-=RenderPhotos;Session.PhotoVisibilityChanged-=RenderVisibility;Session.EffectsChanged-=RenderEffects;Session.LampRepairProgressChanged-=RenderRepairProgress;if(Player)Player.PresentationChanged-=RenderPresentation;}
            // Clearing the root means the next OnEnable clones a fresh tree instead of adding a
            // second copy.
            if(_root!=null){_root.UnregisterCallback<KeyDownEvent>(OnKeyDown,TrickleDown.TrickleDown);_root.UnregisterCallback<WheelEvent>(OnWheel);_root.UnregisterCallback<GeometryChangedEvent>(OnGeometryChanged);_root.Clear();}
            if(_document)_document.enabled=false;if(_panel)Destroy(_panel);if(_font)Destroy(_font);_root=null;
        }
        void Bind(string name,Action action){_root.Q<Button>(name).clicked+=action;}
        static Texture2D Icon(string name)=>Resources.Load<Texture2D>("KeeperUI/Icons/"+name);
        void Text(string name,string text){_root.Q<Label>(name).text=text;}
        void Show(string name,bool value){SetShown(_root.Q(name),value);}
        /// <summary>
        /// DisplayStyle.None takes the element out of layout, not just out of view.
        /// </summary>
        static void SetShown(VisualElement element,bool value){element.style.display=value?DisplayStyle.Flex:DisplayStyle.None;}
        void RenderState()
        {
            // Fuel is rounded up to whole seconds and shown as mm:ss. For example 125.2 gives 126,
            // shown as "02:06"; past 99 minutes the minutes use more digits.
            int secs=Mathf.CeilToInt(Session.Fuel);Text("fuel",(secs/60).ToString("00")+":"+(secs%60).ToString("00"));
            Text("score",Session.Score.ToString());Text("notice",Session.IsRepairingLamp?"Водите мышью влево-вправо — 5 подкачиваний. Esc — выйти.":Session.Message);
            _root.Q("notice").EnableInClassList("repair-hint",Session.IsRepairingLamp);
            // The notice stays up during lamp repair or until MessageUntil passes, and never shows
            // once the game is over.
            Show("notice",(Session.IsRepairingLamp||Time.time<Session.MessageUntil)&&!Session.GameOver);
            // The remaining busy time is clamped at 0 and rounded up, so 0.3 s left shows as 1 s.
            Text("work-status","Действие… "+Mathf.CeilToInt(Mathf.Max(0,Session.BusyUntil-Time.time)).ToString()+" с");Show("work-status",!Session.GameOver&&Session.Busy&&!Session.IsRepairingLamp);
            Text("lamp-warning","Маяк нуждается в ремонте");Show("lamp-warning",Session.LampNeedsRepair&&!Session.IsRepairingLamp);
            // These depend on session flags, so every StateChanged refreshes them too.
            RenderGameOver();RenderCameraAim();RenderObject();RenderVisibility();
        }
        void InitializeGameOver()
        {
            // The sheet's own geometry callback rescales it once its layout size is known or
            // changes.
            _gameOver=_root.Q("game-over");_endSheet=_root.Q("result-panel");_endSheet.RegisterCallback<GeometryChangedEvent>(OnResultGeometryChanged);_endStats=_root.Q("result-stats");_endActions=_root.Q("result-actions");
            _endTitle=_root.Q<Label>("result-title");_endReason=_root.Q<Label>("result-reason");_endScore=_root.Q<Label>("result-score");_endBest=_root.Q<Label>("result-best");
            _endRestart=_root.Q<Button>("restart");_endMenu=_root.Q<Button>("result-menu");_gameOverShown=false;
            // Polled every 16 ms while the element is attached, copying ResultOpacity into the
            // overlay's opacity.
            _gameOver.schedule.Execute(AnimateResult).Every(16);
            _endRestart.clicked+=RestartFromResult;_endMenu.clicked+=MenuFromResult;
            // Navigation moves are stopped so the built-in focus navigation cannot move focus;
            // HandleGameOverKey does its own cycling.
            _gameOver.RegisterCallback<NavigationMoveEvent>(StopResultNavigation,TrickleDown.TrickleDown);
            _gameOver.RegisterCallback<PointerDownEvent>(ClearResultFocus,TrickleDown.TrickleDown);
            InitializeResultPhotos();
            // Screen size seeds _endViewport before any GeometryChanged event arrives.
            ResizeGameOver(Screen.width,Screen.height);
        }
        void ReleaseGameOver()
        {
            // Null checks cover fields that stay unset when InitializeGameOver never ran.
            if(_endSheet!=null)_endSheet.UnregisterCallback<GeometryChangedEvent>(OnResultGeometryChanged);
            if(_endRestart!=null)_endRestart.clicked-=RestartFromResult;if(_endMenu!=null)_endMenu.clicked-=MenuFromResult;
            if(_gameOver!=null){_gameOver.UnregisterCallback<NavigationMoveEvent>(StopResultNavigation,TrickleDown.TrickleDown);_gameOver.UnregisterCallback<PointerDownEvent>(ClearResultFocus,TrickleDown.TrickleDown);}
            CloseResultPhoto();_gameOverShown=false;
        }
        /// <summary>
        /// Both actions need the game to be over and the menu closed, so a click or key while the
        /// menu is open does nothing.
        /// </summary>
        void RestartFromResult(){if(Session.GameOver&&!Session.MenuOpen)Session.BeginRun();}
        void MenuFromResult(){if(Session.GameOver&&!Session.MenuOpen)Session.RequestMenu();}
        void RenderGameOver()
        {
            _endScore.text=Session.Score.ToString("N0",ResultCulture);_endBest.text=Session.Best.ToString("N0",ResultCulture);_endReason.text=Session.EndReason;
            // The stored viewport is reused so score font sizes follow the current score on each
            // render.
            ResizeGameOver(_endViewport.x,_endViewport.y);
            SetShown(_gameOver,Session.ResultReady);
            // Everything below runs only when ResultReady flips.
            if(_gameOverShown==Session.ResultReady)return;
            _gameOverShown=Session.ResultReady;ClearResultFocus(null);
            // On showing, the photo cards are rebuilt and any drag, tooltip, inspection or radio
            // controls are closed. Focus is deferred to a scheduled call that is skipped if the
            // result was hidden again in the meantime.
            if(_gameOverShown){RenderResultPhotos();CancelDrag();HideTip();Player.CloseInspection();Session.Radio?.CloseControls();_gameOver.schedule.Execute(()=>{if(_gameOverShown)_gameOver.Focus();});}
            else{CloseResultPhoto();_gameOver.panel?.focusController.focusedElement?.Blur();}
        }
        /// <summary>
        /// Opacity is only written while the game is over and the session still exists.
        /// </summary>
        void AnimateResult(){if(_gameOver!=null&&Session&&Session.GameOver)_gameOver.style.opacity=Session.ResultOpacity;}
        /// <summary>
        /// The event argument is unused, so RenderGameOver can call this with null.
        /// </summary>
        void ClearResultFocus(PointerDownEvent evt){_endRestart.RemoveFromClassList("end-focus");_endMenu.RemoveFromClassList("end-focus");}
        /// <summary>
        /// Only the chosen action button keeps the end-focus class; photo cards take focus without
        /// it.
        /// </summary>
        void FocusResult(Button button){_endRestart.EnableInClassList("end-focus",button==_endRestart);_endMenu.EnableInClassList("end-focus",button==_endMenu);button.Focus();}
        /// <summary>
        /// IgnoreEvent stops the focus controller from applying its default handling to this event.
        /// </summary>
        void StopResultNavigation(NavigationMoveEvent evt){evt.StopPropagation();_root.panel.focusController.IgnoreEvent(evt);}
        void HandleGameOverKey(KeyDownEvent evt)
        {
            // While the photo viewer is open, every key is swallowed here so nothing behind it
            // reacts.
            if(_resultViewer!=null&&_resultViewer.resolvedStyle.display!=DisplayStyle.None){evt.StopPropagation();_root.panel?.focusController.IgnoreEvent(evt);return;}
            var focused=_root.panel?.focusController.focusedElement;
            if(evt.keyCode==KeyCode.Tab||evt.keyCode==KeyCode.RightArrow||evt.keyCode==KeyCode.LeftArrow||evt.keyCode==KeyCode.UpArrow||evt.keyCode==KeyCode.DownArrow)
            {
                // The cycle order is the photo cards in tree order, then restart, then menu.
                var choices=new List<Button>();_root.Q("result-photos").Query<Button>().ForEach(choices.Add);choices.Add(_endRestart);choices.Add(_endMenu);
                // IndexOf returns -1 when focus is on none of them. With 3 photos (5 choices), a
                // forward step gives (−1+1+5)%5 = 0, the first photo, and a back step gives
                // (−1−1+5)%5 = 3, restart. Shift+Tab, Left and Up step back.
                int index=choices.IndexOf(focused as Button);int step=evt.shiftKey||evt.keyCode==KeyCode.LeftArrow||evt.keyCode==KeyCode.UpArrow?-1:1;FocusResult(choices[(index+step+choices.Count)%choices.Count]);
            }
            else if(evt.keyCode==KeyCode.Home)FocusResult(_endRestart);
            else if(evt.keyCode==KeyCode.End)FocusResult(_endMenu);
            else if(evt.keyCode==KeyCode.Return||evt.keyCode==KeyCode.KeypadEnter||evt.keyCode==KeyCode.Space)
            {
                // Enter or Space activates the focused control; photo cards carry their shot in
                // userData.
                if(focused==_endRestart)RestartFromResult();else if(focused==_endMenu)MenuFromResult();
                else if(focused is Button photo&&_root.Q("result-photos").Contains(photo))OpenResultPhoto((BlockoutShot)photo.userData,photo);
            }
            // Every key is consumed while the game is over, handled or not.
            evt.StopPropagation();_root.panel?.focusController.IgnoreEvent(evt);
        }
        void ResizeGameOver(float width,float height)
        {
            // Zero or negative sizes are ignored, so _endViewport only holds real sizes.
            if(_endSheet==null||width<=0||height<=0)return;_endViewport=new Vector2(width,height);
            // The viewer image height is the smaller of 58% of height and 44% of width. For
            // example 1920×1080 gives min(626.4, 844.8) = 626.4.
            if(_resultViewer!=null)_root.Q<Image>("result-photo-image").style.height=Mathf.Min(height*.58f,width*.44f);
            ScaleResult();
            // The sheet keeps a fixed 1120×640 design size and ScaleResult scales it. Score and
            // best use smaller fonts from 100 000 000 upward.
            _endSheet.style.width=1120;_endSheet.style.height=640;
            _endTitle.style.fontSize=38;_endScore.style.fontSize=Session.Score>=100000000?38:66;_endBest.style.fontSize=Session.Best>=100000000?28:46;
        }
        void OnResultGeometryChanged(GeometryChangedEvent evt)=>ScaleResult();
        void ScaleResult()
        {
            if(_endSheet==null)return;float w=_endSheet.layout.width,h=_endSheet.layout.height;
            if(float.IsNaN(w)||float.IsNaN(h)||w<=0||h<=0)return;
            // For example 1920×1080 gives min(1.5, 1.5) × 1.15 = 1.725.
            float viewportScale=Mathf.Min(_endViewport.x/1280,_endViewport.y/720)*1.15f;
            // The scale is the user scale times the viewport scale, capped so the sheet fits with
            // 16 px on each side. For interface scale 1 at 1920×1080 with a 1120×640 sheet:
            // min(1.725, 1888/1120 ≈ 1.686, 1048/640 = 1.6375) = 1.6375.
            float scale=Mathf.Min(MenuSettings.CurrentInterfaceScale*viewportScale,(_endViewport.x-32)/w,(_endViewport.y-32)/h);_endSheet.style.scale=new StyleScale(new Scale(new Vector3(scale,scale,1)));
        }
        void InitializeResultPhotos()
        {
            _resultViewer=_root.Q("result-viewer");_root.Q<Button>("result-photo-close").clicked+=()=>CloseResultPhoto();
            // A press on the viewer backdrop closes it. The press is stopped in every case so it
            // never reaches the game-over handlers beneath.
            _resultViewer.RegisterCallback<PointerDownEvent>(evt=>{if(evt.target==_resultViewer)CloseResultPhoto();evt.StopPropagation();});
        }
        void RenderResultPhotos()
        {
            // The cards are rebuilt from BestShots each time the result appears.
            var photos=_root.Q("result-photos");photos.Clear();
            for(int i=0;i<Session.BestShots.Count;i++)
            {
                var shot=Session.BestShots[i];var card=new Button{userData=shot};card.AddToClassList("end-photo");
                // Cards are 350 wide with a 24 gap (step 374), centred in the 1120-wide sheet. For
                // 3 shots the first left is (1120−1050−48)/2 = 11, then 385 and 759.
                card.style.left=(1120-Session.BestShots.Count*350-(Session.BestShots.Count-1)*24)/2f+i*374;
                // The first card tilts −4°, the second 2°, and the rest −2°.
                card.style.top=22;float angle=i==1?2:i==0?-4:-2;card.style.rotate=new StyleRotate(new Rotate(angle));
                var image=new Image{image=shot.Image,scaleMode=ScaleMode.ScaleAndCrop,pickingMode=PickingMode.Ignore};
                image.AddToClassList("end-photo-image");card.Add(image);
                var caption=new VisualElement{pickingMode=PickingMode.Ignore};caption.AddToClassList("end-photo-caption");
                var name=new Label(shot.Label){pickingMode=PickingMode.Ignore};name.AddToClassList("end-photo-name");
                var price=new Label("+"+shot.Price.ToString("N0",ResultCulture)){pickingMode=PickingMode.Ignore};price.AddToClassList("end-photo-price");
                caption.Add(name);caption.Add(price);card.Add(caption);
                // Hover brings the card to the front, enlarges it to 1.12 and straightens it;
                // leave restores the scale and the card's own angle.
                card.RegisterCallback<PointerEnterEvent>(_=>{card.BringToFront();card.style.scale=new StyleScale(new Scale(new Vector3(1.12f,1.12f,1)));card.style.rotate=new StyleRotate(new Rotate(0));});
                card.RegisterCallback<PointerLeaveEvent>(_=>{card.style.scale=new StyleScale(new Scale(Vector3.one));card.style.rotate=new StyleRotate(new Rotate(angle));});
                card.clicked+=()=>OpenResultPhoto(shot,card);photos.Add(card);
            }
        }
        void OpenResultPhoto(BlockoutShot shot,Button card)
        {
            // The card is remembered so CloseResultPhoto can give it focus back.
            _resultPhotoReturn=card;_root.Q<Image>("result-photo-image").image=shot.Image;
            _root.Q<Label>("result-photo-title").text=shot.Label;_root.Q<Label>("result-photo-price").text="+"+shot.Price.ToString("N0",ResultCulture)+" очк.";
            // Disabling the game-over tree keeps its buttons from reacting while the viewer is on
            // top.
            SetShown(_resultViewer,true);_gameOver.SetEnabled(false);_root.Q<Button>("result-photo-close").Focus();
        }
        /// <summary>
        /// Returns false when no viewer is open, so the caller can tell whether a close took place.
        /// </summary>
        public bool CloseResultPhoto()
        {
            if(_resultViewer==null||_resultViewer.resolvedStyle.display==DisplayStyle.None)return false;
            // The image reference is dropped so the viewer does not keep the shot's texture.
            SetShown(_resultViewer,false);_root.Q<Image>("result-photo-image").image=null;
            _gameOver.SetEnabled(true);_resultPhotoReturn?.Focus();_resultPhotoReturn=null;return true;
        }
        void RenderPhotos()
        {
            for(int i=0;i<5;i++)
            {
                var v=_slots[i];var shot=Player.PhotoAt(i);
                // A slot shows as selected only when it holds the selected photo and the camera is
                // not out.
                v.EnableInClassList("empty",shot==null);v.EnableInClassList("selected",shot!=null&&i==Player.SelectedSlot&&!Player.CameraEquipped);
                v.Q<Image>("photo").image=shot?.Image;SetShown(v.Q("photo"),shot!=null);SetShown(v.Q("caption"),shot!=null);SetShown(v.Q("empty-icon"),shot==null);
                if(shot!=null)
                {
                    // Marks the texture as changed so the panel shows its current pixels.
                    if(shot.Image&&_root.panel!=null)RuntimePanelUtils.SetTextureDirty(_root.panel,shot.Image);
                    v.Q<Label>("price").text="+"+shot.Price;SetShown(v.Q("sent"),shot.Sent);SetShown(v.Q("pending"),!shot.Sent);
                }
            }
            // Remaining frames are 5 minus the shots taken so far.
            Text("exposures","КАМЕРА   ·   Осталось кадров: "+(5-Session.Shots.Count));
            var selected=Player.SelectedPhoto;Show("held",selected!=null&&!Player.CameraEquipped&&!Player.IsInspecting&&!Session.IsRepairingLamp);
            // Held and inspect details are filled only when a photo is selected.
            if(selected==null)return;
            _root.Q<Image>("held-image").image=selected.Image;_root.Q<Image>("held-image").scaleMode=ScaleMode.ScaleAndCrop;
            // ScaleToFit shows the whole photo in the inspector, while the held card uses
            // ScaleAndCrop to fill its frame.
            _root.Q<Image>("inspect-image").image=selected.Image;_root.Q<Image>("inspect-image").scaleMode=ScaleMode.ScaleToFit;
            Text("held-title",selected.Label);Text("held-price","+"+selected.Price);Text("inspect-title",selected.Label);Text("inspect-price","+"+selected.Price+" очк.");
            Text("inspect-index","СНИМОК "+(Player.SelectedSlot+1));Text("inspect-status",selected.Sent?"Передан в штаб":"Ожидает отправки в штаб");
        }
        void RenderPresentation()
        {
            // A drag is cancelled only when the UI hides or inspection opens, but the tooltip is
            // hidden on every presentation change.
            if(Player.UIHidden||Player.IsInspecting)CancelDrag();HideTip();
            Text("torch-action",Player.FlashlightOn?"Выключить":"Включить");Text("camera-action",Player.CameraEquipped?"Убрать":"Достать");
            _root.Q("torch-dot").EnableInClassList("on",Player.FlashlightOn);_root.Q("camera-dot").EnableInClassList("on",Player.CameraEquipped);
            // Photo, object and visibility renders depend on player flags, so they are refreshed
            // here as well.
            RenderCameraAim();Show("inspector",Player.IsInspecting);RenderPhotos();RenderObject();RenderVisibility();
        }
        void RenderCameraAim()
        {
            Show("viewfinder",Player.CameraEquipped&&!Session.GameOver&&!Session.IsRepairingLamp);Show("camera-action-hint",Player.CameraEquipped&&!Session.GameOver&&!Session.IsRepairingLamp);
            // Viewfinder corners show only while aiming.
            _root.Q("viewfinder").Query(className:"corner").ForEach(corner=>corner.style.display=Player.IsAiming?DisplayStyle.Flex:DisplayStyle.None);
            Show("exposures",Player.IsAiming);Text("camera-action-label",Player.IsAiming?"Сфотографировать":"Прицелиться");Text("camera-action-key",Player.IsAiming?"ЛКМ":"ПКМ");
        }
        void RenderVisibility()
        {
            // The whole HUD hides when the game is over, in clean view, or while a photo is being
            // taken.
            SetShown(_hud, !Session.GameOver && !Player.UIHidden && !Session.TakingPhoto);
            // During lamp repair the stats, equipment, slots and shade are hidden.
            bool gear = !Session.IsRepairingLamp;
            Show("stats",gear);
            Show("equipment",gear);Show("slots",gear);Show("clean-button",gear);Show("reticle",gear);Show("shade",gear);
            SetShown(_gameOver,Session.ResultReady);
            // These overlays are hidden while a photo is taken.
            Show("sleep-fade",!Session.TakingPhoto);Show("flash",!Session.TakingPhoto);
            Show("camera-blink", !Session.TakingPhoto);
        }
        void RenderEffects()
        {
            _root.Q("sleep-fade").style.opacity=Session.Fade;_root.Q("flash").style.opacity=Session.Flash;
        }
        VisualElement _cameraBlink;
        /// <summary>
        /// Blink opacity is read every frame rather than on an event.
        /// </summary>
        void LateUpdate()
        {
            if(_cameraBlink!=null&&Player)_cameraBlink.style.opacity=Player.CameraBlinkOpacity;
        }
        void RenderRepairProgress()
        {
            // The repair progress element is kept hidden.
            Show("lamp-repair-progress", false);
        }
        void RenderObject()
        {
            // During repair the repair station is used; otherwise the station the player is
            // looking at.
            var station=Session.IsRepairingLamp?Session.RepairStation:Player.Focused;
            bool visible=station&&!Session.GameOver&&!Player.IsInspecting&&!Session.IsRepairingLamp;
            // A door gets its own compact prompt; any other station uses the world card.
            bool door=visible&&station.Kind==BlockoutInteractable.Station.Door;Show("door",door);Show("world-card",visible&&!door);
            if(!visible)return;
            if(door){Text("door-label",station.Open?"— Закрыть дверь":"— Открыть дверь");return;}
            string title,description,action,duration,icon;
            switch(station.Kind)
            {
                case BlockoutInteractable.Station.Lamp:title="Лампа маяка";icon="lamp";action=Session.IsRepairingLamp?"Ремонт маяка…":Session.LampNeedsRepair?"Починить маяк":"Ремонт не требуется";duration="";description=Session.IsRepairingLamp?"Мышь влево-вправо — 5 подкачиваний. Esc — выйти.":"Частое мигание предупреждает о поломке через 20 секунд. Во время ремонта отсчёт приостановлен.";break;
                case BlockoutInteractable.Station.Radio:title="Радиостанция";icon="radio";action="Настроить радио";duration="";description="";break;
                case BlockoutInteractable.Station.Bed:title="Кровать смотрителя";icon="bed";action="Лечь спать";duration="";description="Сразу начать следующий день. Остаток топлива и бонус за снимки переносятся.";break;
                default:title="Подзорная труба";icon="telescope";action="Наблюдать";duration="";description="";break;
            }
            Text("object-title",title);Text("object-description",description);Show("object-description",!string.IsNullOrEmpty(description));Text("object-action-label",action);Text("object-duration",duration);
            // The action needs the session not busy and not sleeping. A lamp also needs a pending
            // repair and Preparation at or below zero.
            _root.Q<Image>("object-icon").image=Icon(icon);_root.Q<Button>("object-action").SetEnabled(!Session.Busy&&!Session.Sleeping&&(station.Kind!=BlockoutInteractable.Station.Lamp||(Session.LampNeedsRepair&&Session.Preparation<=0)));
            RenderRepairProgress();
        }
        void Tip(string name,string title,string copy,string footer)
        {var target=_root.Q(name);target.RegisterCallback<PointerEnterEvent>(_=>ShowTip(target,title,copy,footer,null));target.RegisterCallback<PointerLeaveEvent>(_=>HideTip());}
        void ShowPhotoTip(int index,VisualElement target)
        {
            // An empty slot gets placeholder text and no image; a filled slot shows its price,
            // sent state and photo.
            var shot=Player.PhotoAt(index);ShowTip(target,shot?.Label??"Свободный слот",shot!=null?"+"+shot.Price+" очк. · "+(shot.Sent?"Передан в штаб":"Ожидает отправки"):"Здесь появится один из пяти снимков текущего дня.",
                shot!=null?(index+1)+"  Взять · Двойной клик  Рассмотреть · Перетащить  Переставить":"E  Камера · ПКМ  Прицелиться · ЛКМ  Снять",shot?.Image);
        }
        void ShowTip(VisualElement target,string title,string copy,string footer,Texture2D photo)
        {
            // No tooltip shows while the UI is hidden, during inspection or a drag, or while the
            // cursor is locked.
            if(Player.UIHidden||Player.IsInspecting||IsDragging||Cursor.lockState==CursorLockMode.Locked)return;
            Text("tip-title",title);Text("tip-copy",copy);Text("tip-footer",footer);
            // The Texture2D converts to bool, so a null or destroyed photo hides the image.
            _root.Q<Image>("tip-image").image=photo;Show("tip-image",photo);
            SetShown(_tooltip,true);
            // The target is kept so size changes to the tooltip can reposition it.
            _tipTarget=target;PositionTip(target);
        }
        /// <summary>
        /// Only size changes reposition, so the tooltip's own move does not set off another
        /// reposition.
        /// </summary>
        void OnTipGeometryChanged(GeometryChangedEvent evt){if(_tipTarget!=null&&evt.oldRect.size!=evt.newRect.size)PositionTip(_tipTarget);}
        void PositionTip(VisualElement target)
        {
            if(target.panel==null)return;
            // Bounds are converted into #hud's local space because #hud is scaled and the tooltip
            // lives in it.
            Vector2 min=_hud.WorldToLocal(target.worldBound.min),max=_hud.WorldToLocal(target.worldBound.max);
            float width=_tooltip.resolvedStyle.width,height=_tooltip.resolvedStyle.height;
            // Fallback sizes apply before the tooltip's layout has resolved.
            if(float.IsNaN(width)||width<=0)width=292;
            if(float.IsNaN(height)||height<=0)height=170;
            // The tooltip is centred over the target and clamped to 12 px margins. A target
            // spanning x 100–200 with width 292 gives (300−292)/2 = 4, clamped to 12.
            _tooltip.style.left=Mathf.Clamp((min.x+max.x-width)*.5f,12,Mathf.Max(12,_hud.resolvedStyle.width-width-12));
            // The tooltip sits above the target when there is room for it plus 20 px, otherwise 12
            // px below.
            float y=min.y>height+20?min.y-height-12:max.y+12;
            _tooltip.style.top=Mathf.Clamp(y,12,Mathf.Max(12,_hud.resolvedStyle.height-height-12));
        }
        void HideTip(){_tipTarget=null;if(_tooltip!=null)SetShown(_tooltip,false);}
        public bool IsDragging=>_dragFrom>=0;
        void BeginDrag(PointerDownEvent e,int index)
        {
            // Only the primary button starts anything, and not while the cursor is locked or the
            // session is busy.
            if(e.button!=0||Cursor.lockState==CursorLockMode.Locked||Session.Busy)return;
            // A double click selects the slot and opens inspection without starting a drag.
            if(e.clickCount==2){Player.SelectPhoto(index);Player.OpenInspection();e.StopPropagation();return;}
            // Capturing the pointer makes move and up events reach this slot even after the
            // pointer leaves it. Empty slots never start a drag.
            if(Player.PhotoAt(index)==null)return;CancelDrag();HideTip();_dragFrom=index;_pointerId=e.pointerId;_dragStart=e.position;_captor=_slots[index];_captor.CapturePointer(_pointerId);e.StopPropagation();
        }
        void MoveDrag(PointerMoveEvent e)
        {
            // Moved becomes true once the pointer travels more than 7 px times _hudScale, and
            // stays true. At _hudScale 1.5 the threshold is 10.5 px.
            if(_dragFrom<0||e.pointerId!=_pointerId)return;_dragMoved|=Vector2.Distance(_dragStart,e.position)>7*_hudScale;
            _slots[_dragFrom].EnableInClassList("dragging",_dragMoved);_dropSlot=-1;
            // The drop slot is the last slot containing the pointer, which can be the origin slot.
            for(int i=0;i<5;i++){bool target=_dragMoved&&_slots[i].worldBound.Contains(e.position);_slots[i].EnableInClassList("drop-target",target);if(target)_dropSlot=i;}
            e.StopPropagation();
        }
        void EndDrag(PointerUpEvent e)
        {
            // The state is copied first because CancelDrag resets it.
            if(_dragFrom<0||e.pointerId!=_pointerId)return;int from=_dragFrom,to=_dropSlot;bool moved=_dragMoved;CancelDrag();
            // A press without movement selects the slot. A move that ends off every slot does
            // nothing, and a move back onto the origin swaps it with itself.
            if(moved&&to>=0)Player.SwapPhotos(from,to);else if(!moved)Player.SelectPhoto(from);
            e.StopPropagation();
        }
        public void CancelDrag()
        {
            // _captor is cleared before release because releasing fires PointerCaptureOutEvent,
            // which calls CancelDrag again; the second call then finds no captor.
            _dragFrom=-1;_dropSlot=-1;_dragMoved=false;var captor=_captor;_captor=null;
            if(captor!=null&&captor.HasPointerCapture(_pointerId))captor.ReleasePointer(_pointerId);foreach(var s in _slots){s?.RemoveFromClassList("dragging");s?.RemoveFromClassList("drop-target");}
        }
        int _dragEscapeFrame=-1;
        /// <summary>
        /// After one cancel, repeat calls in the same frame still return true, so every Escape
        /// handler that frame sees the key as used.
        /// </summary>
        internal bool TryCancelDragOnEscape()
        {
            if(_dragEscapeFrame==Time.frameCount)return true;
            if(!IsDragging)return false;
            _dragEscapeFrame=Time.frameCount;CancelDrag();return true;
        }
        void OnKeyDown(KeyDownEvent e){
            if(Session.GameOver){HandleGameOverKey(e);return;}
            // Escape is stopped only when it actually cancelled a drag.
            if(e.keyCode==KeyCode.Escape&&TryCancelDragOnEscape())e.StopPropagation();
            // Tab is always stopped so UI focus never moves by Tab during play.
            if(e.keyCode==KeyCode.Tab)e.StopPropagation();
        }
        /// <summary>
        /// A positive wheel delta moves to the next photo and a negative one to the previous.
        /// </summary>
        void OnWheel(WheelEvent e){if(Session.GameOver||Player.SelectedPhoto==null||Player.CameraEquipped||Player.UIHidden)return;Player.CyclePhoto(e.delta.y>0?1:-1);e.StopPropagation();}
        void OnApplicationFocus(bool focus){if(!focus){CancelDrag();HideTip();}}
        void OnGeometryChanged(GeometryChangedEvent e)=>ResizeHud(e.newRect.width,e.newRect.height);
        /// <summary>
        /// The current root size is reapplied when the user's interface scale changes.
        /// </summary>
        void RefreshInterfaceScale(){if(_root!=null)ResizeHud(_root.resolvedStyle.width,_root.resolvedStyle.height);}
        void ResizeHud(float width,float height)
        {
            if(float.IsNaN(width)||float.IsNaN(height)||width<=0||height<=0)return;
            ResizeGameOver(width,height);
            // Only screens larger than 1280×720 scale up. For example 1920×1080 gives 1.5 and a
            // logical size of 1280×720, while smaller screens keep 1.
            float viewportScale=Mathf.Max(1,Mathf.Min(width/1280,height/720));
            width/=viewportScale;height/=viewportScale;
            // The user scale is capped by width/680, but never below 1. At setting 1.25 and
            // logical width 1280: min(1.25, 1.88) = 1.25, so _hudScale = 1.875 and the work area
            // is 1024×576.
            float scale=Mathf.Min(MenuSettings.CurrentInterfaceScale,Mathf.Max(1,width/680));
            _hudScale=viewportScale*scale;
            float workWidth=width/scale,workHeight=height/scale;
            // #hud is sized in unscaled units and scaled from its top-left corner, so after
            // scaling it covers the root.
            _hud.style.right=_hud.style.bottom=StyleKeyword.Auto;_hud.style.width=workWidth;_hud.style.height=workHeight;
            _hud.style.transformOrigin=new TransformOrigin(Length.Percent(0),Length.Percent(0),0);
            _hud.style.scale=new StyleScale(new Scale(new Vector3(_hudScale,_hudScale,1)));
            // The edge margin and slot size come from the logical width; the slot minimum is 62
            // below 600 wide and 88 otherwise.
            float edge=Mathf.Clamp(width*.025f,22,52),slotSize=Mathf.Clamp(width*.0755f,width<600?62:88,142f);
            // compact and narrow test the work width, while wide tests the logical width.
            _hud.EnableInClassList("compact",workWidth<1050);_hud.EnableInClassList("wide",width>=1800);_hud.EnableInClassList("narrow",workWidth<600);
            _root.Q("stats").style.top=_root.Q("stats").style.right=_root.Q("equipment").style.left=_root.Q("clean-button").style.right=edge;
            // Slots are capped so five fit across the work width with 12 px each to spare.
            slotSize=Mathf.Min(slotSize,workWidth/5-12);foreach(var slot in _slots){slot.style.width=slotSize;slot.style.height=slotSize*.88f;}
            float heldWidth=Mathf.Clamp(width*.173f,210,334);_root.Q("held").style.width=heldWidth;_root.Q("held-image").style.height=(heldWidth-14)/1.58f;
            _root.Q("inspect-image").style.height=Mathf.Min(Mathf.Min(height,workHeight)*.58f,Mathf.Min(920f,workWidth*.84f)*.53f);
            _root.Q("fuel").style.fontSize=Mathf.Clamp(width*.015f,19,27);
            _root.Q("score").style.fontSize=Mathf.Clamp(width*.018f,24,34);
            HideTip();
            _root.Q("world-card").style.width=Mathf.Min(width>=1800?330:300,workWidth-32);_root.Q("notice").style.maxWidth=Mathf.Min(540,workWidth-32);_tooltip.style.width=Mathf.Min(292,workWidth-24);
        }
        void DrawShade(MeshGenerationContext context)
        {
            // Allocates 8 vertices and 12 indices: two quads of two triangles each.
            var rect=context.visualElement.contentRect;var m=context.Allocate(8,12);
            for(int part=0;part<2;part++)
            {
                // The top band spans 0–22% of the height and fades from dark to clear; the bottom
                // band spans 62–100% and fades from clear to dark.
                float y1=part==0?0:rect.height*.62f,y2=part==0?rect.height*.22f:rect.height;
                var c1=part==0?new Color32(5,12,23,181):new Color32(5,10,18,0);var c2=part==0?new Color32(5,12,23,0):new Color32(5,10,18,199);
                m.SetNextVertex(new Vertex{position=new Vector3(0,y1,Vertex.nearZ),tint=c1});m.SetNextVertex(new Vertex{position=new Vector3(rect.width,y1,Vertex.nearZ),tint=c1});
                m.SetNextVertex(new Vertex{position=new Vector3(rect.width,y2,Vertex.nearZ),tint=c2});m.SetNextVertex(new Vertex{position=new Vector3(0,y2,Vertex.nearZ),tint=c2});
                // The second quad's indices are offset by 4, and each quad draws triangles 0-1-2
                // and 2-3-0.
                ushort b=(ushort)(part*4);foreach(ushort i in new ushort[]{0,1,2,2,3,0})m.SetNextIndex((ushort)(b+i));
            }
        }
    }
}
