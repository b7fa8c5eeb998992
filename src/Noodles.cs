/*
 * Takes a cup of noodles through its stages. Attack on its collider opens the lid, water poured in
 * through IWaterFillable fills it, the microwave's cook call cooks it, and another Attack eats it.
 * Each stage reports a task number to the task manager. The isOpen, isWater and isCooked flags
 * enforce the order, so a stage reached out of turn is refused.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using Random = UnityEngine.Random;

public class Noodles : MonoBehaviour, IWaterFillable
{
    public GameObject deckel;
    public GameObject water;
    public GameObject noodles;
    public Material cookedMaterial;
    public AudioClip openSound;
    public AudioClip eatSound;
    public List<AudioClip> DeckelCollideSounds;
    public ParticleSystem steamEffect;
    
    public bool isOpen;
    public bool isWater;
    public bool isCooked;
    
    private AudioSource audioSource;
    private InputSystem_Actions inputs;
    private float waterLevel;
    float IWaterFillable.waterLevel { get => waterLevel; set => waterLevel = value; }
    
    private void Awake()
    {
        inputs = new InputSystem_Actions();
        inputs.Player.Attack.performed += ctx => tryOpen();
    }

    void Start()
    {
        audioSource = GetComponent<AudioSource>();
    }
    
    private void OnEnable() => inputs.Player.Enable();
    private void OnDisable() => inputs.Player.Disable();

    void Update()
    {

    }

    void tryOpen()
    {
        // An open cup that is not yet cooked does nothing on click; a cooked cup can be eaten and
        // a closed one opened.
        if (isOpen && !isCooked) return;

        Ray ray = new Ray(Camera.main.transform.position, Camera.main.transform.forward);
        if (Physics.Raycast(ray, out RaycastHit hit, 3f))
        {
            if (hit.collider == GetComponent<Collider>())
            {                   
                if (isCooked)
                {
                    eat();
                } else if (!isOpen)
                {
                    open();
                }
            }
        }
    }

    void eat()
    {
        noodles.SetActive(false);
        audioSource.PlayOneShot(eatSound);
        if (steamEffect != null) steamEffect.Stop();
        Game.taskDisplayer.DisplayMonologue(TranslationHelper.Instance.Get("eatingnoodles"));
        Game.taskManager.InitiateTask(5);
        // After five seconds this removes only this component, not the game object.
        Destroy(this, 5f);
    }

    void open()
    {
        audioSource.PlayOneShot(openSound);
        
        // The lid is unparented and given a collider, a physics body, impact sounds and the
        // Grabable tag, so it falls off and can be picked up.
        deckel.transform.parent = null;
        deckel.GetComponent<Collider>().enabled = true;
        deckel.AddComponent<Rigidbody>(); 
        deckel.AddComponent<CollideSound>().collisionSounds = DeckelCollideSounds;
        deckel.tag = "Grabable";
        isOpen = true;
        
        Game.taskManager.InitiateTask(2);
    }

    public void cook()
    {
        if (isWater)
        {
            isCooked = true;
            water.SetActive(false);
            noodles.GetComponent<Renderer>().material = cookedMaterial;
            if (steamEffect != null) steamEffect.Play();
            Game.taskManager.InitiateTask(4);
        }
    }

    public bool FillWater(float amount)
    {
        if (!isOpen || isCooked || isWater) return false;
        
        waterLevel += amount;
        
        // Amounts add up across calls, so four pours of 0.25 fill the cup. A return of true means
        // the pour was accepted, even before the cup is full.
        if (waterLevel >= 1)
        {
            isWater = true;
            water.SetActive(true);
            Game.taskManager.InitiateTask(3);
        }
        
        return true;
    }
}
