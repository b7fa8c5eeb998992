/*
 * Moves the game through numbered tasks 0 to 5. Each call to InitiateTask shows the matching
 * monologue or task line, and a task number is accepted only if it is higher than the current one,
 * so no stage is repeated or undone. Tasks 1 to 4 show a monologue and set the next task line in
 * its callback, so the line appears once that monologue has finished or been replaced.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class TaskManager : MonoBehaviour
{
    public int CurrentTaskID = -1;
    private TranslationHelper th;
    
    private TaskDisplayer td;
    private void Awake()
    {
        CurrentTaskID = -1;
    }

    private void Start()
    {
        th = TranslationHelper.Instance;
        td = Game.taskDisplayer;
    }

    public void InitiateTask(int taskID)
    {
        // CurrentTaskID starts at -1 so that task 0 passes; a higher number can jump over earlier
        // tasks.
        if (taskID <= CurrentTaskID)
        {
            Debug.LogWarning($"Task '{taskID}' has already been completed. Skipping");
            return;
        };
        
        Debug.Log($"Task '{taskID}' initiated.");
        CurrentTaskID = taskID;
        
        switch (taskID)
        {
            case 0:
                td.DisplayTask(th.Get("taskFindNoodles"));
                break;
            
            case 1:
                td.DisplayMonologue(th.Get("findingnoodles"), 8, () =>
                {
                    td.DisplayTask(th.Get("taskOpenLid"));
                });
                break;
            
            case 2:
                td.DisplayMonologue(th.Get("openingnoodles"), 8, () =>
                {
                    td.DisplayTask(th.Get("taskFillWater"));
                });
                break;
            
            case 3:
                td.DisplayMonologue(th.Get("wateringnoodles"), 8, () =>
                {
                    td.DisplayTask(th.Get("taskCookNoodles"));
                });
                break;
            
            case 4:
                td.DisplayMonologue(th.Get("finishnoodles"), 8, () =>
                {
                    td.DisplayTask(th.Get("taskEatNoodles"));
                });
                break;
            
            case 5:
                td.ClearTask();
                break;
            
            default:
                Debug.LogWarning($"Task '{taskID}' is not recognized.");
                break;
        }
        
        
    }
}
