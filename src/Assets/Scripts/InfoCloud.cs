using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class InfoCloud : MonoBehaviour {

    public static InfoCloud Instance { get; private set; }
    private static Text infoText;
    private static Coroutine deactivateCoroutine;

    private static ParticleSystem sparks;

    private const int DIST = 10;

    private void Awake() {
        Instance = this;

        infoText = GameObject.Find("Canvas").transform.Find("InfoText").GetComponent<Text>();

        sparks = GameObject.Find("SparksClick").GetComponent<ParticleSystem>();
    }

    // Start is called before the first frame update
    void Start() {
        infoText.gameObject.SetActive(false);
    }

    public static void ShowIncomeCloud(string value, Vector2 pos) {
        if (deactivateCoroutine != null)
            Instance.StopCoroutine(deactivateCoroutine);
        deactivateCoroutine = Instance.StartCoroutine(Deactivate());

        infoText.transform.localPosition = new Vector3(pos.x + Random.Range(-DIST, DIST + 1),
            pos.y + Random.Range(-DIST, DIST + 1));
        infoText.gameObject.SetActive(true);
        infoText.text = "+" + value;
    }

    public static void ShowSparkles() {
        if (!sparks.isPlaying) {
            sparks.transform.rotation = Quaternion.Euler(Random.Range(-90f, -45f), Random.Range(180f, 360f), 0);
            sparks.Play();
        }
    }

    static IEnumerator Deactivate() {
        yield return new WaitForSecondsRealtime(.5f);
        infoText.gameObject.SetActive(false);
    }

    public static Vector2 WorldToCanvasPosition(RectTransform canvas, Camera camera, Vector3 position) {
        //Vector position (percentage from 0 to 1) considering camera size.
        //For example (0,0) is lower left, middle is (0.5,0.5)
        Vector2 temp = camera.WorldToViewportPoint(position);

        //Calculate position considering our percentage, using our canvas size
        //So if canvas size is (1100,500), and percentage is (0.5,0.5), current value will be (550,250)
        temp.x *= canvas.sizeDelta.x;
        temp.y *= canvas.sizeDelta.y;

        //The result is ready, but, this result is correct if canvas recttransform pivot is 0,0 - left lower corner.
        //But in reality its middle (0.5,0.5) by default, so we remove the amount considering cavnas rectransform pivot.
        //We could multiply with constant 0.5, but we will actually read the value, so if custom rect transform is passed(with custom pivot) , 
        //returned value will still be correct.

        temp.x -= canvas.sizeDelta.x * canvas.pivot.x;
        temp.y -= canvas.sizeDelta.y * canvas.pivot.y;

        if (temp.x < -180f)
            temp.x = -180f;
        else if (temp.x > 180f)
            temp.x = 180f;
        if (temp.y < -55f)
            temp.y = -55f;
        else if (temp.y > 200f)
            temp.y = 200f;

        return temp;
    }
}
