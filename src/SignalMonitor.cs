using System.Collections;
using UnityEngine;

public class SignalMonitor : MonoBehaviour
{
    public float checkInterval = 60f;  // Check the signal every 60 seconds
    public float signalTimeout = 120f;  // Stop if no signal for 120 seconds
    private float lastSignalTime;
    public bool signalActive;  // Status of signal

    private Coroutine checkSignalCoroutine;  // Reference to coroutine

    void Awake()
    {
        // Disable the script initially, so it doesn't start automatically
        enabled = false;
    }

    void Update()
    {
        // Simulate receiving a signal with the '5' key for testing in the editor
        if (Input.GetKeyDown(KeyCode.Alpha5))
        {
            ReceiveSignal();  // Simulate that a signal has been received
        }

        // Simulate signal loss with the left Ctrl key for testing in the editor
        if (Input.GetKeyDown(KeyCode.LeftControl))
        {
            HandleSignalStop();  // Simulate signal loss
        }
    }

    // This function should be called externally when a signal is send.
    public void ReceiveSignal()
    {
        lastSignalTime = Time.time;  // Save the specific initial time where a signal was received.
        signalActive = true; // The signal is active now
        Debug.Log("Signal received at: " + lastSignalTime);
    }

    // Coroutine to check for the lack of a signal every 60 seconds
    IEnumerator CheckSignal()
    {
        while (true)
        {
            yield return new WaitForSeconds(checkInterval);

            // Check if enough time has passed since the last signal
            if (Time.time - lastSignalTime > signalTimeout)
            {
                if (signalActive)
                {
                    HandleSignalStop();
                }
            }
        }
    }

    void HandleSignalStop()
    {
        if (signalActive)
        {
            signalActive = false;
            Debug.Log("Signal has stopped.");
            enabled = false;

            // Stop the coroutine properly
            StopMonitoring();

        }
    }

    public void StartMonitoring()
    {
        // Ensure checkSignalCoroutine is not already started
        if (checkSignalCoroutine == null)
        {
            lastSignalTime = Time.time;
            signalActive = true;
            enabled = true;  // enable the script in the Inspector
            checkSignalCoroutine = StartCoroutine(CheckSignal());  // Start coroutine
        }
    }

    // To stop the monitoring time interval.
    public void StopMonitoring()
    {
        if (checkSignalCoroutine != null)
        {
            StopCoroutine(checkSignalCoroutine);  // Explicitly pass coroutine reference
            checkSignalCoroutine = null;  // Reset the reference
        }
    }
}
