/*
 * Sends zombies in waves: when zombiesTillNextSpawn reaches 0 and the game is not finished, wave n
 * spawns n + 1 zombies at the top of the screen and moves the progress bar to n over the wave
 * count. The last wave triggers the final-wave call, and clearing it wins the level; loadLevel
 * must set the wave count first.
 */
using EZ_Pooling;
using UnityEngine;

public class SpawnManager : MonoBehaviour {

    //links
    public GameManager gameManager;
    public Transform zombiePrefab;

    //-1 holds spawning, 0 asks for the next wave
    public int zombiesTillNextSpawn = -1;
    private int waves;
    private int wave;

    public void loadLevel(int level) {
        // Level 2 gives 3 waves; level 25 gives 5.
        waves = 3 + level / 10;
        wave = 0;
    }

    void Update () {
        if (zombiesTillNextSpawn != 0 || gameManager.gameFinished) {
            return;
        }
        if (wave == waves) {
            gameManager.handleWon();
            return;
        }
        wave++;
        int count = wave + 1;
        Camera cam = Camera.main;
        for (int i = 0; i < count; i++) {
            // Spreads the zombies evenly across the width: for 2 zombies, screen x is 240 and 480
            // of 720.
            Vector3 pos = cam.ScreenToWorldPoint(new Vector3(cam.pixelWidth * (i + 1f) / (count + 1), cam.pixelHeight, -cam.transform.position.z));
            EZ_PoolManager.Spawn(zombiePrefab, pos, Quaternion.identity).GetComponent<ZombieAI>().row = i;
        }
        zombiesTillNextSpawn = count;
        gameManager.updateWaves((float)wave / waves);
        if (wave == waves) {
            gameManager.handleFinal();
        }
    }

    //the wave in play comes again
    public void goStepBack() {
        if (wave > 0) {
            wave--;
        }
        zombiesTillNextSpawn = 0;
    }
}
