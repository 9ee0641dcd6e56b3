/*
 * Runs the title screen: the tap prompt starts hidden, the title sprite and prompt text are loaded
 * from the "GameData" data at start, and the prompt appears once car, track and main camera are
 * ready.
 */
using UnityEngine;

public class TitlePannel : MonoBehaviour {

	private GameObject mTapToPlay;
	private bool IsPlayGameConnected;

	// Use this for initialization
	private void Awake () {
		mTapToPlay = transform.Find("TapToPlay").gameObject;
		// Awake runs before Start, so mTapToPlay exists when Start sets its label.
		mTapToPlay.SetActive(false);
	}

	private void Start () {
		// Google Analytics:
		GoogleAnalyticsManager.instance.Screen("TITLE");
		DocsPin.DocsData data = DocsPin.DocsRoot.findData("GameData");
		if(data != null){

			UISprite titleMain = transform.Find("TitleMain").gameObject.GetComponent<UISprite>();

			// MakePixelPerfect resizes the sprite to the new image, so the old size is saved and
			// restored to keep the layout.
			int old_height = titleMain.height;
			int old_width = titleMain.width;
			titleMain.spriteName = data.get<string>("TITLE.SPRITE", "content");
			titleMain.MakePixelPerfect();
			titleMain.height = old_height;
			titleMain.width = old_width;

			UILabel label = mTapToPlay.GetComponent<UILabel>();
			label.text = data.get<string>("TITLE.TOUCHSCREEN", "content");
		}
	}

	// Update is called once per frame
	private void Update () {
		if(StagePlayManager.Instance.kIsInitialCar && StagePlayManager.Instance.kIsInitialTrack && StagePlayManager.Instance.kMainCamera.gameObject.activeSelf){
			mTapToPlay.SetActive(true);
			// Readiness holds every frame, so this flag limits the Google Play connect call to
			// once.
			if(!IsPlayGameConnected){
				StoreGameAssistManager.instance.GooglePlayManagerConnect();
				IsPlayGameConnected = true;
			}
		}
	}
}
