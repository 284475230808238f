/*
 * Adapts the attached camera at Awake to the screen, against a 1080x1920 portrait design.
 * Orthographic cameras get a size that keeps the design width visible on narrower screens;
 * perspective cameras widen the field of view from 20 on narrower screens. Only Portrait changes
 * camera settings, but the optional background is rescaled in the perspective path for every
 * orientation. GetCameraAreaWithDistance and ConvertWordPositionToCameraPosition use _camera,
 * which FixScreen assigns, so they need Awake to have run.
 */
using UnityEngine;

/**
 * 摄像机适配代码
 */
public class CameraAutoFix : MonoBehaviour
{
	[SerializeField]private Transform background;
	 //最小显示范围
	private float designOrthographicSize;
	
	private float designHeight;
    private float designWidth;
	private float designAspect;

	Camera _camera;
    //初始化时进行屏幕适配
	public void Awake()
	{
		FixScreen();
	}

    //屏幕适配的处理
	private void FixScreen()
	{	//获取当前屏幕方向，游戏设置的屏幕方向，分辨率比，如果屏幕方向
		UnityEngine.ScreenOrientation currentOrientation = Screen.orientation;
		_camera = gameObject.GetComponent<Camera>();
		bool isOrthographic = _camera.orthographic;
		//屏幕宽高比
		float aspect = (float)Screen.width / Screen.height;
		// Design aspect is 1080/1920 = 0.5625; a 1080x2340 screen gives about 0.4615, which counts
		// as narrower than the design.
		designHeight = 1920;
		designWidth = 1080;
		//计算出设计规定的宽高比
		designAspect = designWidth / designHeight;

		if (isOrthographic)
			OrthographicFix(currentOrientation, aspect);
		else
			PerspectiveFix(currentOrientation, aspect);

	}

    /// <summary>
    /// 摄像机是正交的，适配处理
    /// </summary>
    /// <param name="designAutoRotation"></param>
    /// <param name="aspect"></param>
	private void OrthographicFix(UnityEngine.ScreenOrientation designAutoRotation, float aspect)
	{	//设置摄像机最小显示范围
		designOrthographicSize = 18;
		// 18 * 0.5625 = 10.125 is the design half-width in world units; a narrower aspect enlarges
		// the size, e.g. 10.125 / 0.4615 ≈ 21.94. Wider screens get 18, and an exactly equal
		// aspect leaves the size unchanged.
		float constantWidthSize = designOrthographicSize * designAspect;
		switch (designAutoRotation)
		{	
            //设置的屏幕方向为竖向，分辨率比<规定分辨率比
			case UnityEngine.ScreenOrientation.Portrait:
			if (aspect < designAspect)

					_camera.orthographicSize = constantWidthSize / aspect;
                //设置的屏幕方向为竖向，分辨率比>规定分辨率比
                if (aspect > designAspect){
				  _camera.orthographicSize = designOrthographicSize;
                }
                break;

			case UnityEngine.ScreenOrientation.PortraitUpsideDown:
				break;

			case UnityEngine.ScreenOrientation.LandscapeLeft:
			case UnityEngine.ScreenOrientation.LandscapeRight:
				break;

			case UnityEngine.ScreenOrientation.AutoRotation:
				break;
		}
	}

    /// <summary>
    /// 摄像机是透视的，做出调整
    /// </summary>
    /// <param name="designAutoRotation"></param>
    /// <param name="aspect"></param>
	private void PerspectiveFix(UnityEngine.ScreenOrientation designAutoRotation, float aspect)
	{


		float constantFiledOfView = 20;

		switch (designAutoRotation)
		{
			case UnityEngine.ScreenOrientation.Portrait:
				if (aspect < designAspect)
				{
					// Scales the 20-degree base by the aspect ratio, e.g. 20 * 0.5625 / 0.4615 ≈
					// 24.4; wider screens keep the camera's own field of view.
					_camera.fieldOfView = constantFiledOfView * (designAspect / aspect);
				}
				break;

			case UnityEngine.ScreenOrientation.PortraitUpsideDown:
				break;

			case UnityEngine.ScreenOrientation.LandscapeLeft:
				break;

			case UnityEngine.ScreenOrientation.LandscapeRight:
				break;

			case UnityEngine.ScreenOrientation.AutoRotation:
				break;
		}


		// The x scale is multiplied by aspect/designAspect and by the ratio of the current field
		// of view to 20; y is the scaled x divided by aspect times the same ratio, and z is kept.
		if (background)
		{
			Vector3 backgroundScale = background.localScale;
			float backgroundScaleX = backgroundScale.x * (aspect / designAspect);
			background.localScale = new Vector3(backgroundScaleX * (_camera.fieldOfView / constantFiledOfView), backgroundScaleX / aspect * (_camera.fieldOfView / constantFiledOfView), backgroundScale.z);
		}
	}

    /// <summary>
    /// 根据与摄像机的距离求某条直线的高度(已知摄像机垂直方向FOV)
    /// </summary>
    /// <param name="distance">直线到摄像机的距离</param>
    /// <returns></returns>
	public CamereArea GetCameraAreaWithDistance(float distance)
	{
		//计算相关参数
		float fieldOfViewAngle = _camera.fieldOfView * 0.5f * Mathf.Deg2Rad;
		// height is distance times the tangent of half the vertical field of view, i.e. half the
		// visible height at that depth; e.g. 20 degrees at distance 10 gives about 1.76. width
		// applies the camera's aspect to it.
		float aspect = _camera.aspect;
		//求出垂直方向FOV，距摄像机distance处的直线的高度
		float height = distance * Mathf.Tan(fieldOfViewAngle);
		float width = height * aspect;
		return new CamereArea { height = height, width = width };
	}

    /// <summary>
    /// Holds the half-height and half-width computed by GetCameraAreaWithDistance.
    /// </summary>
    public struct CamereArea
    {
        public float height;
        public float width;

		public override string ToString()
		{
			return "(height:"+height+";width:"+width+")";
		}
    }

	/// <summary>
	/// 物体世界坐标转本相机的椎形投影坐标
	/// 先获取该坐标在（8，8，）处的相机坐标，再转本相机
	/// </summary>
	/// <param name="wordPosition">相机世界坐标</param>
	/// <param name="aimZ">转换到目标其于本相机的Z轴</param>
	/// <returns></returns>
	public Vector3 ConvertWordPositionToCameraPosition(Vector3 wordPosition,float aimZ)
	{
        //在当前相机椎形投影下，获取该点坐标在有效范围位置的宽高（本）
        CameraAutoFix.CamereArea camereArea1 = GetCameraAreaWithDistance(wordPosition.z- transform.position.z);

        //在相机参数变更后，获取原坐标在新参数下的宽高 Z为新相机椎形坐标的Z
        CameraAutoFix.CamereArea camereArea2 = GetCameraAreaWithDistance(aimZ- transform.position.z);

        //计算宽高缩放比
        float scaleY = camereArea2.height / camereArea1.height;
        // The tangent and aspect cancel, so both ratios equal the ratio of the two distances; e.g.
        // a point 10 in front moved to a depth of 20 gets x and y doubled, with z kept.
        float scaleX = camereArea2.width / camereArea1.width;

        return new Vector3(wordPosition.x * scaleX, wordPosition.y * scaleY, wordPosition.z);
	}
}
