/*
 * Runs one sync: it passes progress into the slider and, when done, calls the caller's callback if
 * one was given, then destroys its own GameObject.
 */
using UnityEngine;
using System;
using UnityEngine.UI;


public class SyncUI : MonoBehaviour {

	public Slider progressBar;
	Action onSyncComplete;


	public void StartSync(Action onSyncComplete) {

		this.onSyncComplete = onSyncComplete;

		GetComponent<SyncController>().Sync(OnProgressPublish, OnSyncComplete);
	}

	void OnProgressPublish(float progress) {

		this.progressBar.value = progress;
	}

	void OnSyncComplete() {

		if (onSyncComplete != null) onSyncComplete();

		Destroy(gameObject);


	}


}
