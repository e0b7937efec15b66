/*
 * Moves a spawned zombie down the screen each frame. One that passes the bottom edge costs a life;
 * one tapped while walking adds score and triggers GameManager's combo and achievement checks.
 * Either way it leaves: the spawner's count drops by one, the object is destroyed and GameManager
 * checks for survivors. stopAnims freezes it.
 */
using UnityEngine;

public class ZombieAI : MonoBehaviour {

    public int zombieType = 1;
    /// <summary>
    /// World units per second of scaled time, so a slowed time scale slows the zombie too.
    /// </summary>
    public float speed = 1.5f;
    public int row;
    private bool walking = true;
    private GameManager gameManager;

    void Awake () {
        gameManager = GameObject.FindGameObjectWithTag("GameController").GetComponent<GameManager>();
    }

    void Update () {
        if (!walking) {
            return;
        }
        Vector3 pos = transform.position;
        transform.position = new Vector3(pos.x, pos.y - speed * Time.deltaTime, pos.z);
        // Screen point (0,0) maps to the bottom edge of the view, world y -5 with the default
        // camera.
        if (transform.position.y < Camera.main.ScreenToWorldPoint(new Vector3(0, 0, 0)).y) {
            gameManager.minusLife();
            leave();
        }
    }

    void OnMouseDown () {
        if (walking) {
            gameManager.increaseScore();
            gameManager.checkCombo(transform.position, row, zombieType);
            gameManager.checkZombieAchivements(zombieType);
            leave();
        }
    }

    private void leave() {
        SpawnManager spawner = gameManager.spawnManager;
        // Counting down only above zero keeps a held count of -1, or a count of 0, from changing.
        if (spawner.zombiesTillNextSpawn > 0) {
            spawner.zombiesTillNextSpawn -= 1;
        }
        Destroy(gameObject);
        gameManager.checkSurvivors();
    }

    public void stopAnims() {
        walking = false;
        GetComponent<Animator>().enabled = false;
    }
}
