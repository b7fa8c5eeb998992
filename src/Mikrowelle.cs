/*
 * Runs a microwave. Attack on its collider with the door shut starts the hum clip and sets
 * running; Update then spins the plate, and the clip playing out ends the run. Opening the door
 * stops the sound and the run at once. From two seconds into a run, anything on the plate without
 * a Noodles component is destroyed and the microwave blows up. At the end of a run, uncooked
 * noodles on the plate are cooked. The set of objects touching the plate comes from the Plate
 * component.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;

public class Mikrowelle : MonoBehaviour
{
    public Door door;
    public Collider interactCollider;
    public Transform plate;
    public Plate plateScript;
    public Light microwaveLight;
    public GameObject explosionPrefab;
    public float plateRotationSpeed = 50f;
    public GameObject nebel;
    
    private AudioSource audioSource;
    private InputSystem_Actions inputs;
    
    private bool running;
    private bool saidMonologue;

    private void Awake()
    {
        inputs = new InputSystem_Actions();
        inputs.Player.Attack.performed += ctx => TryInteract();
    }
    private void OnEnable() => inputs.Player.Enable();
    private void OnDisable() => inputs.Player.Disable();
    
    private void Start()
    {
        audioSource = GetComponent<AudioSource>();
    }
    
    private void Update()
    {
        // This is set before the checks below, so the light lags a change of state by one frame.
        microwaveLight.enabled = running;
        

        if (door.isOpen)
        {
            audioSource.Stop();
            running = false;
        }
        
        // The clip's end is the only timer, so a run lasts exactly as long as the audio clip.
        if (!audioSource.isPlaying && running)
        {
            finishRunning();
            running = false;
        }

        if (running)
        {
            plate.Rotate(Vector3.forward, plateRotationSpeed * Time.deltaTime);

            if (audioSource.time > 2f)
            {
                checkObject();
            }
        }
    }
    

    private void TryInteract()
    {
        if (door.isOpen || running) return;

        // This ray starts at the camera's position along its forward axis and has a fixed range of
        // 3 units.
        Ray ray = new Ray(Camera.main.transform.position, Camera.main.transform.forward);
        if (Physics.Raycast(ray, out RaycastHit hit, 3f))
        {
            if (hit.collider == interactCollider)
            {
                startMicrowave();
            }
        }
    }

    private void startMicrowave()
    {
        audioSource.Play();
        running = true;
        
        // The line about heating the noodles is spoken once, and only while task 3 is the current
        // task.
        if (Game.taskManager.CurrentTaskID == 3 && !saidMonologue)
        {
            Game.taskDisplayer.DisplayMonologue(TranslationHelper.Instance.Get("wavingnoodles"), 8);
            saidMonologue = true;
        }
    }

    private void checkObject()
    {
        // Every foreign object is destroyed, then explode runs once and removes the microwave itself.
        bool foreign = false;
        foreach (var obj in plateScript.collidingObjects)
        {
            Noodles noodles = obj.GetComponent<Noodles>();
            if (noodles == null)
            {
                Destroy(obj);
                foreign = true;
            }
        }
        if (foreign) explode();
    }

    private void finishRunning()
    {
        Debug.Log("Microwave finished running.");
        foreach (var obj in plateScript.collidingObjects)
        {
            Noodles noodles = obj.GetComponent<Noodles>();
            if (noodles == null)
            {
                explode();
            }

            if (noodles != null && !noodles.isCooked)
            {
                noodles.cook();
            }
        }
    }

    private void explode()
    {
        Game.taskDisplayer.DisplayMonologue("Guess the microwave didn’t like my culinary creativity", 6f);
        //turn on fog
        nebel.SetActive(true);

        Instantiate(explosionPrefab, transform.position, transform.rotation);
        
        Destroy(gameObject);
    }
}
