/*
 * Drives an endless runner minigame. Each frame the player moves along +x at a velocity that grows
 * every two seconds, 40-unit map tiles are laid ahead, and obstacles spawn 30 units ahead in one
 * of three lanes at z -3, 0 or 3. Touching "Reward" triggers raises the score. Leaving the camera
 * view ends the run, shows a panel with gold worth score × 4.8 × gold per second (at least 5), and
 * freezes time. TakeGold hands the result to RunnerLinker's static fields and loads the "main"
 * scene.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using DG;
using DG.Tweening;

public class RunnerManager : MonoBehaviour
{

    Vector3 target;
    Vector3 mapLast;
    public GameObject[] prefabs;
    public float velocity = 1f;
    /// <summary>
    /// Lane state: both flags false means the middle lane, onLeft means the z = 3 lane, and onRight
    /// means the z = -3 lane.
    /// </summary>
    bool onLeft = false;
    bool onRight = false;
    private Vector3 startPoint = new Vector3(-6f, 0f, 0f);

    private const double PRIZE_THRESHOLD = 5; // Minimum reduced Gold Per Second
    private double wonGold;

    [SerializeField] private Text scoreText;
    [SerializeField] private Transform gameOverPanel;

    private int score = 0;
    private float distance = 0f;
    private int dingCounter = 0;

    void Awake()
    {
        AudioManager.instance.PlayMinigameClip();
    }

    void Start()
    {
        mapLast = Vector3.zero;
        // Runs the minigame at double speed, so every scaled wait below, including the
        // acceleration step, passes twice as fast in real time. TakeGold sets it back to 1.
        Time.timeScale = 2f;
        score = 0;
        StartCoroutine(SpawnObstacles(3f, 1.5f));
        StartCoroutine(Acceleration());
        RefreshScore();
        dingCounter = 0;
    }

    IEnumerator Acceleration()
    {
        while (true)
        {
            yield return new WaitForSeconds(2f);
            velocity += 0.25f;
        }
    }

    void Update()
    {
        RenderMap();
        distance = Vector3.Distance(startPoint, transform.position);
        // The target is one unit ahead, and MoveTowards steps velocity × deltaTime toward it. That
        // is velocity units per second along x, as long as a frame's step stays under one unit.
        target = new Vector3(transform.position.x + 1f, transform.position.y, transform.position.z);
        transform.position = Vector3.MoveTowards(transform.position, target, Time.deltaTime * velocity);
        CheckForGameOver();
    }

    public void BankLeft()
    {
        if (onLeft || gameOverPanel.gameObject.activeSelf)
        {
            return;
        }

        // From the right lane, a left bank only returns to the middle, so onLeft stays false; from
        // the middle it enters the left lane. The method does nothing when the player is already
        // left or after game over.
        if (!onRight)
        {
            onLeft = true;
        }

        onRight = false;
        transform.position += new Vector3(0f, 0f, 3f);
    }

    public void BankRight()
    {
        if (onRight || gameOverPanel.gameObject.activeSelf)
        {
            return;
        }

        if (!onLeft)
        {
            onRight = true;
        }

        onLeft = false;
        transform.position -= new Vector3(0f, 0f, 3f);
    }

    // stworzenie przeszkody 
    public void CreateObstacle()
    {
        // Int Random.Range(-1, 2) gives -1, 0 or 1, so the lane is z = -3, 0 or 3.
        float rand = Random.Range(-1, 2) * 3;
        Vector3 pos = new Vector3(transform.position.x + 30f, 0f, rand);
        GameObject obstacle = Instantiate(prefabs[0], pos, Quaternion.Euler(new Vector3(0f, 0f, 0f)));
        Destroy(obstacle, 40);
    }

    IEnumerator Freeze()
    {
        yield return new WaitForSeconds(0.5f);
        // Runs half a scaled second after game over, which is a quarter real second at timeScale
        // 2.
        Time.timeScale = 0f;
    }

    // sprawdzenie, czy gracz jest on screen
    private void CheckForGameOver()
    {
        Vector3 screenPos = Camera.main.WorldToViewportPoint(gameObject.transform.position);
        // Viewport x and y run from 0 to 1 on screen, and z > 0 means the point is in front of the
        // camera.
        bool onScreen = screenPos.z > 0 && screenPos.x > 0 && screenPos.x < 1 && screenPos.y > 0 && screenPos.y < 1;
        // The active panel stops game over from running more than once.
        if (!onScreen && !gameOverPanel.gameObject.activeSelf)
        {
            StartCoroutine(Freeze());
            GameOverScreen();
        }
    }

    private void RefreshScore()
    {
        scoreText.text = string.Format(LocalizationText.GetText("ScoreKey"), score);
    }

    private void RenderMap()
    {
        // Vector2.Distance drops z, so lane changes don't affect it. Example: with mapLast at 0
        // and the player at x = -6, a tile goes to x = 40 and mapLast becomes 40; the next tile
        // spawns once the player passes x = 0.
        if (Vector2.Distance(mapLast, transform.position) < 40)
        {
            GameObject map = Instantiate(prefabs[1], new Vector3(mapLast.x + 40f, mapLast.y, mapLast.z), Quaternion.Euler(Vector3.zero));
            Destroy(map, 25f);
            mapLast += Vector3.right * 40f;
        }
    }

    // spawn przeszkody
    private IEnumerator SpawnObstacles(float startDelay, float spawnDelay, bool recursiveCall = false)
    {
        yield return new WaitForSeconds(startDelay);
        // Each obstacle shortens the gap by 0.01 s from 1.5 s. About 120 obstacles come before the
        // gap settles near 0.3 s for the rest of the run.
        while (spawnDelay > 0.3f)
        {
            CreateObstacle();
            spawnDelay -= 0.01f;
            yield return new WaitForSeconds(spawnDelay);
        }

        while (true)
        {
            CreateObstacle();
            yield return new WaitForSeconds(spawnDelay);
        }
    }


    void OnCollisionEnter(Collision col)
    {
        if (col.transform.tag == "Obstacle")
        {
            print(col.transform.name);
        }
    }

    void OnTriggerEnter(Collider col)
    {
        if (col.transform.tag == "Reward")
        {
            score += 1;
            RefreshScore();
            dingCounter++;

            // The score sound plays on every third reward.
            if (dingCounter == 3)
            {
                SfxManager.Instance.PlayScoreSound();
                dingCounter = 0;
            }
        }
    }

    private void GameOverScreen()
    {
        if (GameManager.GoldPerSecondWithoutSellers < PRIZE_THRESHOLD)
        {
            // Example: below the threshold, a score of 10 gives 5 × 10 × 4.8 = 240 gold. At 20
            // gold per second the same score gives 960.
            wonGold = PRIZE_THRESHOLD * score * 4.8;
        }
        else
        {
            wonGold = GameManager.GoldPerSecondWithoutSellers * score * 4.8;
        }

        RunnerLinker.distance = distance;

        
        gameOverPanel.gameObject.SetActive(true);
        gameOverPanel.Find("Outcome").GetComponent<Text>().text = LocalizationText.GetText("MiniGamesGameOver");
        gameOverPanel.Find("Gold").Find("Text").GetComponent<Text>().text = string.Format(LocalizationText.GetText("Gold"), NumbersTools.Format(wonGold));
        gameOverPanel.DOScale( 1f, 0.35f);
    }

    public void TakeGold()
    {
        RunnerLinker.wonGold = wonGold;
        RunnerLinker.chosen = "gold";
        RunnerLinker.score = score;
        Time.timeScale = 1f;
        SceneManager.LoadScene("main");
    }

}
