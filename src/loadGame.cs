/*
 * Loads MainScene as soon as the animator enters the state carrying this behaviour.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class loadGame : StateMachineBehaviour
{
    override public void OnStateEnter (Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        SceneManager.LoadScene("MainScene");
    }
}
