// Assets/Projects/SalaDeEstar/SalaDeEstar.unity, the scene that the sample project's asset bundle
// names: a living room whose walls, floor and ceiling take their modules' materials, a sofa slot,
// the five interactables, the first-person player with the centre ray, and the configurator's HUD
// (side panel, hint, save/load/report/reset bar, tutorial). The player stands at (0, 0, -1) facing
// north (+z); every target is within the ray's 5 m.
using StarterAssets;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.StandIn;
using UnityEngine.UI;
using static Player.SceneKit;
using static Player.Viewer.Kit;
using Item = ProjectConfigurationManager.ConfiguredItem;

namespace Player.Viewer
{
    /// <summary>
    /// Builds the living room in one pass from Build, where each private helper creates one part
    /// and returns the objects that later steps wire into other components. The order inside Build
    /// matters wherever a field needs an object made earlier.
    /// </summary>
    internal static class Room
    {
        /// <summary>
        /// ViewerScenes.Register pairs this path with Build, so loading the scene under this path
        /// runs the builder below.
        /// </summary>
        internal const string ScenePath = "Assets/Projects/SalaDeEstar/SalaDeEstar.unity";

        /// <summary>
        /// A verbatim string, so every JSON quote is doubled. It holds one map, Player, with one
        /// button action, Edit Mode, bound to Space, and Player() parses it with
        /// InputActionAsset.FromJson.
        /// </summary>
        private const string Actions = @"{ ""name"": ""Viewer"", ""maps"": [ { ""name"": ""Player"",
            ""actions"": [ { ""name"": ""Edit Mode"", ""type"": ""Button"" } ],
            ""bindings"": [ { ""path"": ""<Keyboard>/space"", ""action"": ""Edit Mode"" } ] } ] }";

        /// <summary>
        /// Steps that depend on earlier ones: the renderers from Box feed the configuration items,
        /// and the camera from Player feeds both the raycaster and the selector. The one panel from
        /// Panel is shared by the sofa slot, UIPanelManager and MaterialUIManager. Toolbar must run
        /// before Tutorial, because Tutorial looks up "Toolbar" under the canvas.
        /// </summary>
        internal static void Build()
        {
            // The project's layer for light fittings, which the centre ray looks through.
            Layers.Name(8, "Lumi");
            // uGUI buttons only receive pointer clicks when an EventSystem is in the scene.
            Node<EventSystem>("EventSystem", null);

            // One InteractionModule per surface tag; the tag passed to Module has to match the tag
            // the surface boxes get and the PanelItem tags further down.
            var changer = Node<MaterialChanger>("MaterialChanger", null);
            // These material instances are reused as each surface's starting material and as
            // entries in its module. For example, the north wall starts grey, and grey is the
            // second option of the Wall module.
            Material white = Material("Branco Gelo", new Color(0.95f, 0.96f, 0.97f)), grey = Material("Cinza Urbano", new Color(0.5f, 0.5f, 0.52f));
            Material porcelain = Material("Porcelanato Bege", new Color(0.85f, 0.8f, 0.7f)), snow = Material("Branco Neve", Color.white);
            // The wall module offers three materials, and only the wood one carries a texture
            // path.
            changer.modules.Add(Module("Wall", "Paredes", white, grey, Material("Madeira Natural", Color.white, "Textures/madeira")));
            changer.modules.Add(Module("Floor", "Pisos", porcelain, Material("Carvalho Claro", new Color(0.75f, 0.6f, 0.45f))));
            changer.modules.Add(Module("Ceiling", "Teto", snow, Material("Gesso Rústico", new Color(0.9f, 0.88f, 0.85f))));

            Transform room = Node("Room", null).transform;
            Transform walls = Node("Walls", room).transform;
            // The vector reads as the box centre. The floor's centre at y -0.05 with 0.1 thickness
            // puts its top at 0, and the ceiling's centre at 3.05 puts its underside at 3.0. That
            // matches walls 3 high centred at 1.5, in a room 7 by 7 around the origin.
            MeshRenderer north = Box("North", walls, new Vector3(0f, 1.5f, 3.5f), new Vector3(7f, 3f, 0.2f), grey, "Wall");
            MeshRenderer east = Box("East", walls, new Vector3(3.5f, 1.5f, 0f), new Vector3(0.2f, 3f, 7f), white, "Wall");
            MeshRenderer floor = Box("Floor", room, new Vector3(0f, -0.05f, 0f), new Vector3(7f, 0.1f, 7f), porcelain, "Floor");
            MeshRenderer ceiling = Box("Ceiling", room, new Vector3(0f, 3.05f, 0f), new Vector3(7f, 0.1f, 7f), snow, "Ceiling");
            // Built before the configuration because the sofa item points at the slot's
            // GameObject.
            FurnitureSlot sofa = SofaSlot(room);
            Interactables(room);

            // The configuration items are what saving and the reports work from. The four surfaces
            // are referenced by renderer, the sofa by its slot.
            var config = Node<ProjectConfigurationManager>("ProjectConfiguration", null);
            config.configuredItems.Add(Surface("Parede Norte", ReportCategory.Wall, north));
            config.configuredItems.Add(Surface("Parede Leste", ReportCategory.Wall, east));
            config.configuredItems.Add(Surface("Piso", ReportCategory.Floor, floor));
            config.configuredItems.Add(Surface("Teto", ReportCategory.Ceiling, ceiling));
            // The furniture item has no targetRenderer; it points at the slot object that holds
            // the options.
            config.configuredItems.Add(new Item { itemName = "Sofá", itemType = ItemType.Furniture, category = ReportCategory.Furniture, furnitureParent = sofa.gameObject });

            // The camera comes back through the out parameter, so the raycaster and ObjectSelector
            // use the same camera the player looks through.
            GameObject player = Player(out Camera camera);
            var raycaster = Node<CenterRaycaster>("CenterRaycaster", null);
            raycaster.cam = camera;
            // GetMask("Lumi") resolves only because layer 8 was named at the start of Build. It
            // gives bit 8 (256), and ~ flips every bit, so the mask holds every layer but Lumi and
            // the ray passes the sconce put on that layer.
            SceneKit.Set(raycaster, "raycastMask", (LayerMask)~LayerMask.GetMask("Lumi"));

            Transform canvas = Ui("Canvas", null).transform;
            // The hint label is handed to UIPanelManager below as hintText.
            TextMeshProUGUI hint = Label("Text_Mensage", canvas);
            UIPanelSlide panel = Panel(canvas, out Transform content, out TextMeshProUGUI title);
            // The sofa slot opens the same side panel as the walls, floor and ceiling.
            sofa.panel = panel;
            Button action = Button("ActionButton", canvas, "Interagir");
            // The handler is added to the button's own object, and its method is wired to the
            // click.
            Ugui.Wire(action.onClick, action.gameObject.AddComponent<ActionButtonHandler>().OnActionButtonPressed);
            raycaster.actionButton = action.gameObject;
            // The action button starts hidden, and the raycaster holds the reference it shows and
            // hides.
            raycaster.actionButton.SetActive(false);
            Button interact = Button("InteractButton", canvas, "Usar");
            Ugui.Wire(interact.onClick, interact.gameObject.AddComponent<InteractButtonHandler>().OnClick);

            var panels = Node<UIPanelManager>("UIPanelManager", null);
            panels.hintText = hint;
            // All three surface tags map to the one side panel.
            panels.panelsByTag = new[] { new PanelItem { tag = "Wall", panel = panel }, new PanelItem { tag = "Floor", panel = panel }, new PanelItem { tag = "Ceiling", panel = panel } };
            panels.playerInput = player.GetComponent<PlayerInput>();
            panels.starterAssetsInputs = player.GetComponent<StarterAssetsInputs>();
            panels.firstPersonController = player.GetComponent<FirstPersonController>();
            // An empty node with no components added here.
            panels.playerFollowCamera = Node("PlayerFollowCamera", null);

            var materialUi = Node<MaterialUIManager>("MaterialUIManager", null);
            materialUi.contentParent = content;
            materialUi.titleText = title;
            materialUi.panelSlide = panel;
            // Prefab templates that MaterialUIManager is handed for the buttons it puts under
            // content.
            materialUi.materialButtonPrefab = MaterialButton();
            materialUi.interactButtonPrefab = InteractButton();

            Toolbar(canvas);
            Tutorial(canvas);
            var selector = Node<ObjectSelector>("ObjectSelector", null);
            selector.cam = camera;
            var sound = Node<UISoundManager>("UISound", null);
            // The click sound plays through an AudioSource on UISound's own object.
            sound.audioSource = Source(sound.gameObject);
            sound.clickSound = Clip("click");
            Node<OriginalStateManager>("OriginalState", null);
            Node<ProjectLoader>("ProjectLoader", null);
        }

        /// <summary>
        /// Both name fields get the same string. The materials keep their argument order, so option
        /// 0 is the first material given.
        /// </summary>
        private static InteractionModule Module(string tag, string name, params Material[] materials) => new()
        {
            tag = tag,
            displayName = name,
            moduleName = name,
            materials = System.Array.ConvertAll(materials, m => new MaterialItem { material = m }),
        };

        /// <summary>
        /// A surface item reaches its object through its renderer, unlike the sofa, which uses
        /// furnitureParent.
        /// </summary>
        private static Item Surface(string name, ReportCategory category, Renderer renderer) =>
            new() { itemName = name, itemType = ItemType.Material, category = category, targetRenderer = renderer };

        /// <summary>The sofa slot by the west side: two variants, the first shown, each with its icon.</summary>
        private static FurnitureSlot SofaSlot(Transform room)
        {
            // The slot sits at (-2, 0, 2) under the room, and its Furniture tag matches the tag of
            // its own module.
            var slot = Node<FurnitureSlot>("SofaSlot", room, new Vector3(-2f, 0f, 2f));
            slot.tag = "Furniture";
            slot.slotID = "sofa-sala";
            Material fabric = Material("Tecido Linho", new Color(0.6f, 0.58f, 0.55f));
            slot.furnitureOptions = new[]
            {
                Option("SofaRetrato", slot.transform, new Vector3(0f, 0.4f, 0f), new Vector3(2f, 0.8f, 0.9f), fabric),
                Option("SofaChaise", slot.transform, new Vector3(0f, 0.4f, 0.2f), new Vector3(2.2f, 0.8f, 1.4f), fabric),
            };
            // The icons match the options by index: icon 0 for SofaRetrato, icon 1 for SofaChaise.
            slot.furnitureIcons = new[] { Sprite("Icons/sofa-retrato"), Sprite("Icons/sofa-chaise") };
            slot.module = new InteractionModule { tag = "Furniture", displayName = "Sofás", moduleName = "Sofás" };
            return slot;
        }

        /// <summary>A furniture option as its model is authored: a node at unit scale (the slot scales it), the sized box inside.</summary>
        private static GameObject Option(string name, Transform slot, Vector3 position, Vector3 size, Material material)
        {
            // The option node sits at the given position; its box is at the node's origin and
            // carries the size.
            GameObject option = Node(name, slot, position);
            Box("Modelo", option.transform, Vector3.zero, size, material);
            return option;
        }

        /// <summary>The hinged door (west), the sliding door (south), the light switch and its sconce (east), the pendant lamp and the fireplace.</summary>
        private static void Interactables(Transform room)
        {
            // The glass colour's alpha of 0.4 is the only translucent value in the room.
            Material oak = Material("Madeira Porta", new Color(0.55f, 0.4f, 0.3f)), glass = Material("Vidro Fosco", new Color(1f, 1f, 1f, 0.4f));

            // The door stands at x -3.45, just inside the west edge at -3.5.
            var door = Node<DoorInteractable>("PortaGiratoria", room, new Vector3(-3.45f, 0f, -1.5f));
            door.pivot = Node("Dobradica", door.transform).transform;
            // The leaf is 0.9 wide and offset 0.45 from the hinge node, so one vertical edge lies
            // on the pivot. Turning the pivot therefore swings the leaf about that edge.
            Box("FolhaPorta", door.pivot, new Vector3(0f, 1.05f, 0.45f), new Vector3(0.05f, 2.1f, 0.9f), oak);
            door.audioSource = Source(door.gameObject);
            (door.openSound, door.closeSound) = (Clip("door-open"), Clip("door-close"));

            var sliding = Node<SlidingDoorInteractable>("PortaCorrer", room, new Vector3(1.5f, 0f, -3.4f));
            // The 1.2 m glass panel is the moving part, not the object that holds the component.
            sliding.door = Box("PainelCorrer", sliding.transform, new Vector3(0f, 1.05f, 0f), new Vector3(1.2f, 2.1f, 0.05f), glass).transform;
            // The open offset of 1.3 m along x is greater than the 1.2 m panel width.
            sliding.openOffset = new Vector3(1.3f, 0f, 0f);
            sliding.audioSource = Source(sliding.gameObject);
            (sliding.openSound, sliding.closeSound) = (Clip("door-open"), Clip("door-close"));

            // The switch at x 3.38 sits just inside the 3.5 east edge of the room, facing the
            // player.
            var lights = Box("Interruptor", room, new Vector3(3.38f, 1.2f, -2f), new Vector3(0.05f, 0.15f, 0.1f), Material("Plástico Branco", Color.white)).gameObject.AddComponent<LightGroupInteractable>();
            MeshRenderer sconce = Box("Arandela", room, new Vector3(3.3f, 2.2f, -0.5f), new Vector3(0.2f, 0.3f, 0.2f), glass);
            // On the Lumi layer, which the raycast mask leaves out.
            sconce.gameObject.layer = 8;
            // The switch's group starts off: its first press turns it on.
            lights.lights = new[] { Lamp("LuzSala", room, new Vector3(3f, 2.2f, -0.5f), 1f) };
            lights.lights[0].enabled = false;
            lights.emissiveObjects = new Renderer[] { sconce };
            lights.audioSource = Source(lights.gameObject);
            lights.switchSound = Clip("switch");

            MeshRenderer shade = Box("Pendente", room, new Vector3(0f, 2.6f, 1f), new Vector3(0.5f, 0.3f, 0.5f), glass);
            // Both pendant lights start at intensity 0. The main light hangs 0.2 m below the
            // shade, and the fill light sits elsewhere in the room.
            var pendant = shade.gameObject.AddComponent<AdvancedLightGroup>();
            pendant.mainLights = new[] { Lamp("LuzPendente", shade.transform, Vector3.down * 0.2f, 0f) };
            pendant.fillLights = new[] { Lamp("LuzPreenchimento", room, new Vector3(0f, 2.8f, -2f), 0f) };
            pendant.emissiveObjects = new Renderer[] { shade };
            pendant.audioSource = Source(shade.gameObject);
            pendant.switchSound = Clip("switch");

            var fireplace = Box("Lareira", room, new Vector3(2f, 0.6f, 2.8f), new Vector3(1.5f, 1.2f, 0.5f), Material("Pedra", new Color(0.4f, 0.4f, 0.42f))).gameObject.AddComponent<FireplaceInteractable>();
            // The fire object is a Light at intensity 2, made as a child of the fireplace box.
            fireplace.firePrefab = Lamp("Fogo", fireplace.transform, Vector3.zero, 2f).gameObject;
        }

        private static Light Lamp(string name, Transform parent, Vector3 position, float intensity)
        {
            // The Light is created as a node under the given parent at the given position.
            var light = Node<Light>(name, parent, position);
            light.intensity = intensity;
            return light;
        }

        /// <summary>The player: look from the mouse, the camera on its camera root, the "Edit Mode" action on Space.</summary>
        private static GameObject Player(out Camera camera)
        {
            // The player's start position is (0, 0, -1).
            GameObject player = Node("Player", null, new Vector3(0f, 0f, -1f));
            player.AddComponent<PlayerInput>().actions = InputActionAsset.FromJson(Actions);
            var controller = player.AddComponent<FirstPersonController>();
            // The camera root sits 1.6 m above the player's feet, and the camera is made under it
            // so it follows the controller's look.
            controller.CinemachineCameraTarget = Node("PlayerCameraRoot", player.transform, new Vector3(0f, 1.6f, 0f));
            camera = Node<Camera>("MainCamera", controller.CinemachineCameraTarget.transform);
            // The MainCamera tag is what Unity's Camera.main looks for.
            camera.tag = "MainCamera";
            // The listener on the camera places sounds relative to the player's head.
            camera.gameObject.AddComponent<AudioListener>();
            return player;
        }

        /// <summary>The side panel the material, furniture and interact buttons go in; it slides in from the right.</summary>
        private static UIPanelSlide Panel(Transform canvas, out Transform content, out TextMeshProUGUI title)
        {
            var panel = Ui<UIPanelSlide>("MaterialPanel", canvas);
            // The panel component moves its own RectTransform.
            panel.panel = (RectTransform)panel.transform;
            // The panel slides between x 1200 and x 800, a 400 unit move.
            panel.hiddenPosition = new Vector2(1200f, 0f);
            panel.visiblePosition = new Vector2(800f, 0f);
            title = Label("Title", panel.transform);
            content = Ui("Content", panel.transform).transform;
            return panel;
        }

        private static GameObject MaterialButton()
        {
            // The prefab's Image goes to MaterialButtonUI, and the Button's click calls that
            // component's OnClick.
            GameObject prefab = Runtime.NewPrefab("MaterialButton");
            var ui = prefab.AddComponent<MaterialButtonUI>();
            ui.image = prefab.AddComponent<Image>();
            Ugui.Wire(prefab.AddComponent<Button>().onClick, ui.OnClick);
            return prefab;
        }

        private static GameObject InteractButton()
        {
            GameObject prefab = Runtime.NewPrefab("InteractButton");
            var ui = prefab.AddComponent<InteractUI>();
            ui.button = prefab.AddComponent<Button>();
            // The visible text is a child label of the prefab; the Button is handed to InteractUI.
            Label("Label", prefab.transform, "Interagir");
            return prefab;
        }

        /// <summary>The bottom bar: save and load slot 0, the PDF and text reports, reset, tutorial and back, with their feedback texts.</summary>
        private static void Toolbar(Transform canvas)
        {
            Transform bar = Ui("Toolbar", canvas).transform;
            var save = Node<SaveManager>("SaveManager", null);
            // Button<int> passes 0 to Save and Load, so both buttons work on slot 0.
            save.saveButton = Button<int>("SaveButton", bar, "Salvar", save.Save, 0);
            save.loadButton = Button<int>("LoadButton", bar, "Carregar", save.Load, 0);
            save.feedbackText = Ui<Text>("SaveFeedback", canvas);
            // The save feedback text starts hidden.
            save.feedbackText.gameObject.SetActive(false);

            var pdf = Node<PDFReportGenerator>("PDFReport", null);
            pdf.ellevikLogo = Texture("Logos/publisher");
            pdf.companyLogo = Texture("Logos/partner");
            pdf.feedbackText = Label("PdfFeedback", canvas);
            // SaveManager's reportButton is the PDF button.
            save.reportButton = Button("PdfButton", bar, "Relatório PDF", pdf.GeneratePDF);
            Button("TextReportButton", bar, "Relatório Texto", Node<ReportButton>("ReportButton", null).Generate);
            Button("ResetButton", bar, "Restaurar", Node<EnvironmentResetManager>("EnvironmentReset", null).ResetEnvironment);
            Button("BackButton", bar, "Voltar", Node<BackButton>("Back", null).GoBack);
        }

        /// <summary>The tutorial: three pages, shown on the first visit with the game paused.</summary>
        private static void Tutorial(Transform canvas)
        {
            var tutorial = Node<TutorialManager>("Tutorial", null);
            GameObject panel = Ui("TutorialPanel", canvas);
            tutorial.tutorialPanel = panel;
            string[] pages = { "Mire em uma parede, piso ou teto para ver os materiais.", "Aperte ESPAÇO para editar e ESC para voltar.", "Salve, restaure ou gere o relatório na barra inferior." };
            // The array has one entry per page string, filled in the loop in the same order.
            tutorial.tutorialImages = new GameObject[pages.Length];
            for (int i = 0; i < pages.Length; i++)
            {
                // The pages are named from 1, so i = 0 gives "Passo1".
                GameObject page = Ui("Passo" + (i + 1), panel.transform);
                page.AddComponent<Image>();
                Label("Caption", page.transform, pages[i]);
                tutorial.tutorialImages[i] = page;
            }
            Button("TutorialPrevious", panel.transform, "Anterior", tutorial.PreviousStep);
            Button("TutorialNext", panel.transform, "Próximo", tutorial.NextStep);
            Button("TutorialClose", panel.transform, "Fechar", tutorial.CloseTutorial);
            // canvas.Find only finds the Toolbar made by Toolbar, which runs first.
            Button("TutorialButton", canvas.Find("Toolbar"), "Tutorial", tutorial.ShowTutorial);
        }
    }
}
