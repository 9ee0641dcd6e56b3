/*
 * Moves and aims the camera rig after each frame's updates, according to kMode. LateUpdate finds
 * the player lazily through HierarchyMember.instance and does nothing until one exists. Start
 * records the rig's initial position, and its y and z become the height and distance used by Top
 * mode. Reset puts the rig back at that start position in Ready mode.
 */
using UnityEngine;

public class PlayerCamera : MonoBehaviour {
    
    public enum Mode {
        None,
        Top,
        Ready,
        Finish,
        Fallen
    }
    
    private Player mPlayer;
    private Transform mPlayerLookAtTrans;
    
    [HideInInspector]
    public Camera kCamera;
    
    [HideInInspector]
    public Mode kMode = Mode.Top;
    
    private float mBackDist;
    private float mUpDist;
    
    Ray mPlayerRay = new Ray();
    
    void Start () {
        mStartPosition = transform.position;
        kCamera = transform.Find("Camera").GetComponent<Camera>();
        
        kMode = Mode.Top;		
        mHeight = transform.position.y;
        
        mDistance= transform.position.z;
    }
    void Update () {
        
    }
    
    void LateUpdate() {
        if (mPlayer == null) {
            mPlayer = HierarchyMember.instance._Player;
            if (mPlayer == null) {
                return;
            }
            mPlayerLookAtTrans = mPlayer.transform.Find("LookAt").transform;
        }
        
        switch(kMode) {
        case Mode.Top :
            
            // Scales the distance by speed. At half of kMaxVelocity the scale is 1.5, and at full
            // speed it is 2.
            float distanceScale = 1+mPlayer.kCurrentVelocity/mPlayer.kMaxVelocity;
            	
            // With mDistance at -10 and a scale of 1.5, the rig sits 15 units opposite the
            // player's forward.
            Vector3 position = (mPlayer.transform.forward * mDistance)*distanceScale;
            
            Vector3 pos = mPlayer.transform.position + position;
            // Height eases toward the player's y plus mHeight by deltaTime*5 of the gap each
            // frame, about 8% at 60 fps. It starts from mTopViewPosition, which stays at zero
            // until Reset sets it.
            pos.y = Mathf.Lerp(mTopViewPosition.y, mPlayer.transform.position.y + mHeight , Time.deltaTime*5);   
            mTopViewPosition = pos;
            transform.position = mTopViewPosition;
            
            mPlayerLookAtTrans = mPlayer.transform.Find("LookAt").transform;
            transform.forward = mPlayerLookAtTrans.position - transform.position;
            break;
        case Mode.Ready:
            transform.LookAt(mPlayerLookAtTrans.position);
            break;
            
        case Mode.Finish:
            transform.LookAt(mPlayer.transform.position);
            break;
            
        case Mode.Fallen:
            // Turns toward the player gradually instead of snapping; the forward setter normalizes
            // the blended vector.
            transform.forward = Vector3.Lerp(transform.forward,  mPlayer.transform.position - transform.position, Time.deltaTime);
            break;
        }
    }
        
        
    public void SetMode(Mode _mode) {
        if (kMode == _mode) {
            return;
        }
        kMode = _mode;
    }
    
    public void Reset() {
        SetMode(Mode.Ready);
        // Also seeds mTopViewPosition, so Top mode's height easing starts from the start height.
        mTopViewPosition = transform.position = mStartPosition;
    }
    
    private Vector3 mStartPosition;
    private Vector3 mTopViewPosition;
    private float mHeight;
    private float mDistance;
}
