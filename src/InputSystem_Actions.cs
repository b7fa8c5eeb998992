// The class that the Input System generates from the project's actions asset
// (InputSystem_Actions.inputactions): it holds the asset's JSON and gives each action map and its
// actions a property.
using UnityEngine.InputSystem;

public partial class @InputSystem_Actions
{
    /// <summary>
    /// The parsed asset holds both maps, Player and UI. Enable and Disable act on it as a whole.
    /// </summary>
    public InputActionAsset asset { get; }
    /// <summary>
    /// The constructor parses the JSON, then looks up each map and action once and keeps them in
    /// readonly fields. With throwIfNotFound true, a name missing from the JSON throws here rather
    /// than leaving a field null.
    /// </summary>
    public @InputSystem_Actions()
    {
        // Space is bound to Jump in this asset, while the viewer room parses its own asset with
        // Space bound to Edit Mode. The five WASD entries are one composite followed by its parts,
        // which attach to the composite listed before them, so their order matters. Any is bound
        // to every keyboard key plus both mouse buttons, so one mouse click triggers Attack or
        // Grab and Any together.
        asset = InputActionAsset.FromJson(@"{
    ""name"": ""InputSystem_Actions"",
    ""maps"": [
        {
            ""name"": ""Player"",
            ""actions"": [
                {
                    ""name"": ""Move"",
                    ""type"": ""Value"",
                    ""expectedControlType"": ""Vector2""
                },
                {
                    ""name"": ""Look"",
                    ""type"": ""Value"",
                    ""expectedControlType"": ""Vector2""
                },
                {
                    ""name"": ""Attack"",
                    ""type"": ""Button"",
                    ""expectedControlType"": ""Button""
                },
                {
                    ""name"": ""Interact"",
                    ""type"": ""Button"",
                    ""expectedControlType"": ""Button""
                },
                {
                    ""name"": ""Crouch"",
                    ""type"": ""Button"",
                    ""expectedControlType"": ""Button""
                },
                {
                    ""name"": ""Jump"",
                    ""type"": ""Button"",
                    ""expectedControlType"": ""Button""
                },
                {
                    ""name"": ""Sprint"",
                    ""type"": ""Button"",
                    ""expectedControlType"": ""Button""
                },
                {
                    ""name"": ""Grab"",
                    ""type"": ""Button"",
                    ""expectedControlType"": ""Button""
                },
                {
                    ""name"": ""Flashlight"",
                    ""type"": ""Button"",
                    ""expectedControlType"": ""Button""
                },
                {
                    ""name"": ""Scroll"",
                    ""type"": ""Value"",
                    ""expectedControlType"": ""Axis""
                },
                {
                    ""name"": ""Time"",
                    ""type"": ""Button"",
                    ""expectedControlType"": ""Button""
                },
                {
                    ""name"": ""PathTracing"",
                    ""type"": ""Button"",
                    ""expectedControlType"": ""Button""
                },
                {
                    ""name"": ""Any"",
                    ""type"": ""Button"",
                    ""expectedControlType"": ""Button""
                }
            ],
            ""bindings"": [
                {
                    ""name"": ""WASD"",
                    ""path"": ""2DVector"",
                    ""action"": ""Move"",
                    ""isComposite"": true,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": ""up"",
                    ""path"": ""<Keyboard>/w"",
                    ""action"": ""Move"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": true
                },
                {
                    ""name"": ""down"",
                    ""path"": ""<Keyboard>/s"",
                    ""action"": ""Move"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": true
                },
                {
                    ""name"": ""left"",
                    ""path"": ""<Keyboard>/a"",
                    ""action"": ""Move"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": true
                },
                {
                    ""name"": ""right"",
                    ""path"": ""<Keyboard>/d"",
                    ""action"": ""Move"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": true
                },
                {
                    ""name"": """",
                    ""path"": ""<Mouse>/delta"",
                    ""action"": ""Look"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""path"": ""<Mouse>/leftButton"",
                    ""action"": ""Attack"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""path"": ""<Keyboard>/e"",
                    ""action"": ""Interact"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""path"": ""<Keyboard>/c"",
                    ""action"": ""Crouch"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""path"": ""<Keyboard>/space"",
                    ""action"": ""Jump"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""path"": ""<Keyboard>/leftShift"",
                    ""action"": ""Sprint"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""path"": ""<Mouse>/rightButton"",
                    ""action"": ""Grab"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""path"": ""<Keyboard>/f"",
                    ""action"": ""Flashlight"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""path"": ""<Mouse>/scroll/y"",
                    ""action"": ""Scroll"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""path"": ""<Keyboard>/t"",
                    ""action"": ""Time"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""path"": ""<Keyboard>/p"",
                    ""action"": ""PathTracing"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""path"": ""<Keyboard>/anyKey"",
                    ""action"": ""Any"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""path"": ""<Mouse>/leftButton"",
                    ""action"": ""Any"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""path"": ""<Mouse>/rightButton"",
                    ""action"": ""Any"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                }
            ]
        },
        {
            ""name"": ""UI"",
            ""actions"": [
                {
                    ""name"": ""Menu"",
                    ""type"": ""Button"",
                    ""expectedControlType"": ""Button""
                }
            ],
            ""bindings"": [
                {
                    ""name"": """",
                    ""path"": ""<Keyboard>/escape"",
                    ""action"": ""Menu"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                }
            ]
        }
    ]
}");
        // Player
        m_Player = asset.FindActionMap("Player", throwIfNotFound: true);
        // Each action is looked up in the Player map by the exact name it has in the JSON.
        m_Player_Move = m_Player.FindAction("Move", throwIfNotFound: true);
        m_Player_Look = m_Player.FindAction("Look", throwIfNotFound: true);
        m_Player_Attack = m_Player.FindAction("Attack", throwIfNotFound: true);
        m_Player_Interact = m_Player.FindAction("Interact", throwIfNotFound: true);
        m_Player_Crouch = m_Player.FindAction("Crouch", throwIfNotFound: true);
        m_Player_Jump = m_Player.FindAction("Jump", throwIfNotFound: true);
        m_Player_Sprint = m_Player.FindAction("Sprint", throwIfNotFound: true);
        m_Player_Grab = m_Player.FindAction("Grab", throwIfNotFound: true);
        m_Player_Flashlight = m_Player.FindAction("Flashlight", throwIfNotFound: true);
        m_Player_Scroll = m_Player.FindAction("Scroll", throwIfNotFound: true);
        m_Player_Time = m_Player.FindAction("Time", throwIfNotFound: true);
        m_Player_PathTracing = m_Player.FindAction("PathTracing", throwIfNotFound: true);
        m_Player_Any = m_Player.FindAction("Any", throwIfNotFound: true);
        // UI
        m_UI = asset.FindActionMap("UI", throwIfNotFound: true);
        // Menu is the UI map's only action, bound to Escape.
        m_UI_Menu = m_UI.FindAction("Menu", throwIfNotFound: true);
    }

    /// <summary>
    /// Enables every action in both maps at once.
    /// </summary>
    public void Enable()
    {
        asset.Enable();
    }

    /// <summary>
    /// Disables every action in both maps at once.
    /// </summary>
    public void Disable()
    {
        asset.Disable();
    }

    // Player
    private readonly InputActionMap m_Player;
    /// <summary>
    /// These fields are set only in the constructor and read through the struct wrappers below.
    /// </summary>
    private readonly InputAction m_Player_Move;
    private readonly InputAction m_Player_Look;
    private readonly InputAction m_Player_Attack;
    private readonly InputAction m_Player_Interact;
    private readonly InputAction m_Player_Crouch;
    private readonly InputAction m_Player_Jump;
    private readonly InputAction m_Player_Sprint;
    private readonly InputAction m_Player_Grab;
    private readonly InputAction m_Player_Flashlight;
    private readonly InputAction m_Player_Scroll;
    private readonly InputAction m_Player_Time;
    private readonly InputAction m_Player_PathTracing;
    private readonly InputAction m_Player_Any;
    /// <summary>
    /// A struct that holds only the wrapper reference, so each copy reads the same underlying
    /// actions.
    /// </summary>
    public struct PlayerActions
    {
        private @InputSystem_Actions m_Wrapper;
        public PlayerActions(@InputSystem_Actions wrapper) { m_Wrapper = wrapper; }
        /// <summary>
        /// The @ only escapes the identifier; the property is named Move.
        /// </summary>
        public InputAction @Move => m_Wrapper.m_Player_Move;
        public InputAction @Look => m_Wrapper.m_Player_Look;
        public InputAction @Attack => m_Wrapper.m_Player_Attack;
        public InputAction @Interact => m_Wrapper.m_Player_Interact;
        public InputAction @Crouch => m_Wrapper.m_Player_Crouch;
        public InputAction @Jump => m_Wrapper.m_Player_Jump;
        public InputAction @Sprint => m_Wrapper.m_Player_Sprint;
        public InputAction @Grab => m_Wrapper.m_Player_Grab;
        public InputAction @Flashlight => m_Wrapper.m_Player_Flashlight;
        public InputAction @Scroll => m_Wrapper.m_Player_Scroll;
        public InputAction @Time => m_Wrapper.m_Player_Time;
        public InputAction @PathTracing => m_Wrapper.m_Player_PathTracing;
        public InputAction @Any => m_Wrapper.m_Player_Any;
        /// <summary>
        /// Enable and Disable here act on the Player map alone and leave the UI map as it is.
        /// </summary>
        public InputActionMap Get() { return m_Wrapper.m_Player; }
        public void Enable() { Get().Enable(); }
        public void Disable() { Get().Disable(); }
        /// <summary>
        /// Reports the Player map's own enabled state.
        /// </summary>
        public bool enabled => Get().enabled;
    }
    /// <summary>
    /// Each access builds a new struct around this instance.
    /// </summary>
    public PlayerActions @Player => new PlayerActions(this);

    // UI
    private readonly InputActionMap m_UI;
    private readonly InputAction m_UI_Menu;
    /// <summary>
    /// The same view pattern as PlayerActions, over the UI map.
    /// </summary>
    public struct UIActions
    {
        private @InputSystem_Actions m_Wrapper;
        public UIActions(@InputSystem_Actions wrapper) { m_Wrapper = wrapper; }
        public InputAction @Menu => m_Wrapper.m_UI_Menu;
        public InputActionMap Get() { return m_Wrapper.m_UI; }
        public void Enable() { Get().Enable(); }
        public void Disable() { Get().Disable(); }
        /// <summary>
        /// Reports the UI map's own enabled state.
        /// </summary>
        public bool enabled => Get().enabled;
    }
    /// <summary>
    /// Each access builds a new UIActions around this instance.
    /// </summary>
    public UIActions @UI => new UIActions(this);
}
