/*
 * Runs the jumper minigame. The player moves right at a velocity that rises every 2 seconds, while
 * map segments and obstacles spawn ahead and are destroyed after 10 seconds. A tap jumps when
 * grounded, and touching a Reward trigger scores a point. Hitting an Obstacle stops time and shows
 * a gold prize. TakeGold then hands the result to JumperLinker and returns to the main scene.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class JumperManager : MonoBehaviour {
    private Vector3 target, last;

    public float velocity;
    private bool grounded;

    /// <summary>
    /// Distance is measured from this point.
    /// </summary>
    private Vector3 startPoint = new Vector3(-9, 0, 0);
    public GameObject prefab;
    public GameObject obstacle;

    private Rigidbody rb;
    private Animator anim;

    private float distance;

    /// <summary>
    /// Floor for the gold-per-second value used in the prize.
    /// </summary>
    private const double PRIZE_THRESHOLD = 5.0;

    [SerializeField]
    Text distanceText, velocityText, scoreText;

    [SerializeField]
    Transform gameOverPanel;

    private int score;

    private double wonGold;

    void Awake() {
        AudioManager.instance.PlayMinigameClip();
    }

    // Use this for initialization
    void Start () {
        rb = GetComponent<Rigidbody>();
        anim = GetComponent<Animator>();

        // Doubles game speed, so the scaled WaitForSeconds delays below also pass twice as fast in
        // real time.
        Time.timeScale = 2f;

        StartCoroutine(Acceleration());

        grounded = true;

        last = new Vector3(-5, -2.78f, 0);
        StartCoroutine(RenderObstacles());

        RefreshScore();

        velocityText.text = velocity.ToString("0.##") + " m/s";
    }

    IEnumerator Acceleration() {
        while (true) {
            yield return new WaitForSeconds(2);
            velocity += 0.25f;
            velocityText.text = velocity.ToString("0.##") + " m/s";
        }
    }

    IEnumerator RenderObstacles() {
        yield return new WaitForSeconds(Random.Range(2.5f, 5f));
        // Either 0 or 5, so obstacles appear at y -0.35 or 4.65.
        int modif = 5 * Random.Range(0, 2);
        var g = Instantiate(obstacle, new Vector3(transform.position.x + 30, -0.35f + modif, 0), Quaternion.Euler(new Vector3(0, 0, 0)));
        Destroy(g, 10);
        StartCoroutine(RenderObstacles());
    }

    IEnumerator Freeze() {
        yield return new WaitForSeconds(0.5f);

        // Stops physics, scaled coroutines and movement until TakeGold restores the scale.
        Time.timeScale = 0f;
    }

    // Update is called once per frame
    void Update () {
        if (Input.touchCount > 0) {
            if (Input.GetTouch(0).phase == TouchPhase.Began) {
                Jump();
            }
        }

        RenderMap();
        RefreshStats();

        // A straight-line distance, so height during a jump counts as well.
        distance = Vector3.Distance(startPoint, transform.position);

        target = new Vector3(transform.position.x + 1, transform.position.y, transform.position.z);
        // With the target 1 unit ahead, each frame moves deltaTime * velocity, capped at 1 unit.
        transform.position = Vector3.MoveTowards(transform.position, target, Time.deltaTime * velocity);
    }

    public void Jump() {
        if (grounded) {
            // Needs near-zero vertical speed and height, so a jump starts only once the player is
            // back at ground level.
            if (rb.velocity.y < 0.01f && transform.position.y < 0.01f) {
                rb.AddForce(Vector3.up * 500);

                grounded = false;
                // The run animation is paused while airborne and resumed on touching Ground.
                anim.speed = 0;
            }
        }
    }

    private void OnTriggerEnter(Collider other) {
        if (other.transform.tag == "Reward") {
            ++score;
            RefreshScore();
            SfxManager.Instance.PlayScoreSound();
        }
    }

    public void OnCollisionEnter(Collision collision) {
        if (collision.transform.tag == "Ground") {
            grounded = true;
            anim.speed = 1;
        }
        if (collision.transform.tag == "Obstacle") {
            anim.speed = 0;

            StartCoroutine(Freeze());

            GameOverScreen();
        }
    }

    void RenderMap() {
        // Spawns the next 20-unit segment once the player is within 20 units of the last one; the
        // first spawns at x 15.
        if ((last.x - transform.position.x) < 20) {
            var map = Instantiate(prefab, new Vector3(last.x + 20, last.y, last.z), Quaternion.Euler(Vector3.zero));
            Destroy(map, 10);
            last += Vector3.right * 20;
        }
    }

    private void RefreshScore() {
        scoreText.text = string.Format(LocalizationText.GetText("ScoreKey"), score);
    }

    private void RefreshStats() {
        // The cast truncates the distance to whole metres.
        distanceText.text = ((int)distance).ToString("0.##") + " m";
    }

    private void GameOverScreen() {
        // Example: at 2 gold/s with score 3 the prize is 5*3*16 = 240; at 100 gold/s it is 4800.
        if (GameManager.GoldPerSecondWithoutSellers < PRIZE_THRESHOLD) {
            wonGold = PRIZE_THRESHOLD * score * 16;
        } else {
            wonGold = GameManager.GoldPerSecondWithoutSellers * score * 16;
        }

        JumperLinker.distance = distance;
        JumperLinker.speed = velocity;

        gameOverPanel.gameObject.SetActive(true);
        gameOverPanel.Find("Outcome").GetComponent<Text>().text = LocalizationText.GetText("MiniGamesGameOver");
        gameOverPanel.Find("Gold").Find("Text").GetComponent<Text>().text = string.Format(LocalizationText.GetText("Gold"), NumbersTools.Format(wonGold));

        gameOverPanel.DOScale(1, .35f);
    }

    public void TakeGold() {
        JumperLinker.wonGold = wonGold;
        JumperLinker.chosen = "gold";

        JumperLinker.score = score;

        // timeScale is global and Freeze set it to 0, so it must be reset before the main scene
        // loads.
        Time.timeScale = 1f;
        SceneManager.LoadScene("main");
    }
}
