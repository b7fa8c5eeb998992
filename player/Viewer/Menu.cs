// The viewer's boot screen and its MainMenu: the project list with its cards, import, delete and
// client panel, the systems kept across scenes (project context, scene loader, status bar, client
// record) and the side menu with the settings panel.
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using static Player.SceneKit;
using static Player.Viewer.Kit;

namespace Player.Viewer
{
    /// <summary>
    /// Builds the objects of the viewer's boot and main menu scenes and wires every reference the
    /// runtime components need.
    /// </summary>
    internal static class Menu
    {
        internal const string BootPath = "Assets/Viewer/Scenes/Boot.unity";
        internal const string MenuPath = "Assets/Viewer/Scenes/MainMenu.unity";

        /// <summary>Boot: the logos fade in turn over a pulsing logo image, then the timed loading bar.</summary>
        internal static void Boot()
        {
            Transform canvas = Ui("Canvas", null).transform;
            var boot = Node<BootManager>("Boot", null);
            boot.logoImage = Ui<Image>("Logo", canvas);
            // The logo starts at alpha 0, fully transparent, so it shows nothing until the boot
            // fade raises it.
            boot.logoImage.color = new Color(1f, 1f, 1f, 0f);
            boot.loadingBar = Ui<Slider>("LoadingBar", canvas);
            boot.loadingText = Label("LoadingText", canvas);
            boot.logos = new[] { Sprite("Logos/publisher"), Sprite("Logos/partner") };
            boot.startupAudio = Source(boot.gameObject, "startup");
        }

        internal static void MainMenu()
        {
            // Without an EventSystem in the scene, no button, toggle or slider receives clicks.
            Node<EventSystem>("EventSystem", null);

            // The context, loader and status bar live under one root that is kept across scenes.
            Transform systems = Node<GlobalSystemsRoot>("Systems", null).transform;
            Node<ProjectContext>("ProjectContext", systems);
            var loader = Node<DynamicSceneLoader>("SceneLoader", systems);
            StatusBar(systems);
            // The two databases are scene roots of their own, outside the Systems root.
            Node<ClientDatabaseManager>("ClientDatabase", null);
            Node<ProjectDatabaseManager>("ProjectDatabase", null);

            Transform canvas = Ui("Canvas", null).transform;
            Label("Title", canvas, "Meus Projetos");
            ProjectListManager list = ProjectList(canvas);

            // The loading screen starts inactive. The scene loader and the loading manager are
            // both given this same object.
            GameObject loading = Ui("LoadingScreen", canvas, active: false);
            Label("Message", loading.transform, "Carregando projeto...");
            loader.loadingScreen = loading;
            var loadingManager = Node<LoadingManager>("LoadingManager", canvas);
            loadingManager.loadingScreen = loading;

            ClientPanel(canvas);
            // This runs last because it needs the list and the loading manager made above:
            // clearing projects reloads the list, and refresh goes through the loading manager.
            SideMenu(canvas, list, loadingManager);
        }

        private static void StatusBar(Transform parent)
        {
            GameObject bar = Ui("StatusBar", parent);
            var status = bar.AddComponent<GlobalStatusBar>();
            status.background = bar.AddComponent<Image>();
            status.statusText = Label("Status", bar.transform);
            status.projectText = Label("Project", bar.transform);
            status.clientText = Label("Client", bar.transform);
            status.versionText = Label("Version", bar.transform);
        }

        private static ProjectListManager ProjectList(Transform canvas)
        {
            var list = Ui<ProjectListManager>("ProjectList", canvas);
            list.content = Ui("Content", list.transform).transform;
            // The list is given a single card prefab built here.
            list.projectCardPrefab = Card();

            var import = list.gameObject.AddComponent<ImportProjectManager>();
            import.projectListManager = list;
            Button("ImportButton", list.transform, "Importar Projeto", import.OpenImportBrowser);

            // This button's label is empty. Its TMP_Text is looked up among its children, so this
            // relies on Button creating a label child even for empty text; otherwise the list gets
            // null.
            Button remove = Button("RemoveButton", list.transform, "", list.ToggleRemoveMode);
            list.removeButtonImage = remove.gameObject.AddComponent<Image>();
            list.removeButtonText = remove.GetComponentInChildren<TMP_Text>();
            Button("CancelRemoveButton", list.transform, "Cancelar", list.CancelRemoveMode);

            // The confirm panel hangs off the canvas rather than the list, and it starts hidden.
            GameObject confirm = Ui("ConfirmDeletePanel", canvas, active: false);
            Label("Question", confirm.transform, "Remover os projetos selecionados?");
            Button("ConfirmDelete", confirm.transform, "Remover", list.ConfirmDeleteProjects);
            Button("CancelDelete", confirm.transform, "Cancelar", list.CancelDeleteProjects);
            list.confirmDeletePanel = confirm;
            return list;
        }

        /// <summary>The card prefab: name, client, status lines, thumbnail, its three buttons and the selection toggle.</summary>
        private static GameObject Card()
        {
            GameObject card = Runtime.NewPrefab("ProjectCard");
            var ui = card.AddComponent<ProjectCardUI>();
            ui.txtNome = Label("Name", card.transform);
            ui.txtClientName = Label("ClientName", card.transform);
            ui.txtClientStatus = Label("ClientStatus", card.transform);
            ui.txtSaveStatus = Label("SaveStatus", card.transform);
            ui.thumbnailImage = Ui<Image>("Thumbnail", card.transform);
            ui.btnOpen = Button("Open", card.transform, "Abrir", ui.OpenProject);
            ui.btnClient = Button("Client", card.transform, "Cliente", ui.OpenClientPanel);
            ui.btnReport = Button("Report", card.transform, "Relatório", ui.OpenReport);
            ui.selectionToggle = Ui<Toggle>("Select", card.transform);
            // The highlight starts inactive, so a new card shows as unselected.
            ui.selectionHighlight = Ui("Highlight", card.transform, active: false);
            ui.selectionHighlight.AddComponent<Image>();
            return card;
        }

        private static void ClientPanel(Transform canvas)
        {
            var manager = Node<ClientPanelManager>("ClientPanelManager", canvas);
            // The overlay starts hidden, and its Image gives it something to draw when it is
            // shown.
            manager.darkOverlay = Ui("DarkOverlay", canvas, active: false);
            manager.darkOverlay.AddComponent<Image>();

            GameObject panel = Ui("ClientPanel", canvas, active: false);
            manager.clientPanel = panel;
            var info = panel.AddComponent<ClientInfoPanel>();
            // panelRoot is the panel itself, the same object the manager holds as clientPanel.
            info.panelRoot = panel;
            Label("Heading", panel.transform, "Dados do Cliente");
            info.clientInput = Input("ClientName", panel.transform);
            info.phoneInput = Input("Phone", panel.transform);
            info.phoneInput.gameObject.AddComponent<PhoneMask>().inputField = info.phoneInput;
            info.addressInput = Input("Address", panel.transform);
            info.projectInput = Input("ProjectName", panel.transform);
            // Save gets two actions: it stores the client data, then closes the panel through the
            // manager.
            Button("SaveClient", panel.transform, "Salvar", info.SaveClientData, manager.Close);
            Button("CloseClient", panel.transform, "Fechar", manager.Close);
        }

        /// <summary>The side menu (settings, clear projects, refresh) and the settings panel that fades in.</summary>
        private static void SideMenu(Transform canvas, ProjectListManager list, LoadingManager loading)
        {
            var side = Ui<SideMenuController>("SideMenu", canvas);
            // The cast needs the side menu to carry a RectTransform; a plain Transform would throw
            // here. The menu is sized 300 by 800 units.
            side.panel = (RectTransform)side.transform;
            side.panel.sizeDelta = new Vector2(300f, 800f);
            // The toggle button sits on the canvas, outside the side menu it opens and closes.
            Button("MenuButton", canvas, "Menu", side.ToggleMenu);

            GameObject settings = Ui("SettingsPanel", canvas, active: false);
            // The CanvasGroup is added before UIFadeIn, which fades this panel in.
            settings.AddComponent<CanvasGroup>();
            settings.AddComponent<UIFadeIn>();
            var toggle = side.gameObject.AddComponent<UIPanelToggle>();
            toggle.targetPanel = settings;
            Button("SettingsButton", side.transform, "Configurações", toggle.OpenPanel);
            var clear = side.gameObject.AddComponent<ClearProjectsTest>();
            // After clearing, the list reloads so the removed projects leave the screen.
            Button("ClearProjects", side.transform, "Limpar Projetos", clear.ClearProjects, list.LoadProjects);
            // Refresh reloads the MainMenu scene by name through the loading manager.
            Button("RefreshButton", side.transform, "Atualizar", loading.LoadScene, "MainMenu");

            Label("Heading", settings.transform, "Configurações");
            var audio = Node<AudioSettingsManager>("AudioSettings", canvas);
            audio.volumeSlider = Ui<Slider>("VolumeSlider", settings.transform);
            audio.volumeSlider.value = 1f;
            // The value is set before SetVolume is wired, so setting it to 1 here does not call
            // SetVolume. A Slider raises onValueChanged whenever its value changes.
            Ugui.Wire(audio.volumeSlider.onValueChanged, audio.SetVolume);
            Label("VolumeValue", audio.volumeSlider.transform).gameObject.AddComponent<sliderText>().decimalPlaces = 2;

            var quality = Node<GraphicsSettingsManager>("GraphicsSettings", canvas);
            quality.qualityText = Label("QualityText", settings.transform);
            Button("QualityPrevious", settings.transform, "<", quality.PreviousQuality);
            Button("QualityNext", settings.transform, ">", quality.NextQuality);

            var sample = settings.AddComponent<DropdownSample>();
            // These fields are set by name, so the strings must match DropdownSample's field
            // names.
            SceneKit.Set(sample, "dropdownWithoutPlaceholder", Ui<TMP_Dropdown>("Dropdown", settings.transform));
            var placeholder = Ui<TMP_Dropdown>("DropdownPlaceholder", settings.transform);
            // -1 leaves no option selected, so this dropdown opens on its placeholder.
            placeholder.value = -1;
            SceneKit.Set(sample, "dropdownWithPlaceholder", placeholder);
            SceneKit.Set(sample, "text", Label("DropdownResult", settings.transform));
            Button("DropdownCheck", settings.transform, "Verificar", sample.OnButtonClick);
            Button("CloseSettings", settings.transform, "Fechar", toggle.ClosePanel);
        }
    }
}
