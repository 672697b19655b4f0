using UnityEngine;

public class TimeManager : MonoBehaviour
{
    private static TimeManager _instance;
    public static TimeManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<TimeManager>();

                // Create a new GameObject if no instance exists
                if (_instance == null)
                {
                    GameObject obj = new GameObject("TimeManager");
                    _instance = obj.AddComponent<TimeManager>();
                }
            }
            return _instance;
        }
    }

    private float _globalTime;  // Private field to store the global time

    public float GlobalTime
    {
        get { return _globalTime; }
        set { _globalTime = value; }
    }

    void Awake()
    {
        // Ensure only one instance of the TimeManager
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (_instance != this)
        {
            Destroy(gameObject);  // Destroy duplicate instances if any
        }
    }

    // Update is called once per frame
    void Update()
    {
        _globalTime += Time.deltaTime;  // Increment the global time by the time since the last frame
    }

    public void ResetTime()
    {
        _globalTime = 0;  // Reset time to zero if needed
    }
}
