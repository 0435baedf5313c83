/*
 * Holds base paths for packaged assets and for streaming assets.
 */
using UnityEngine;


public class PlatformPath {

	public static readonly string PathURL = Application.dataPath + "!assets/";     //以jar:file://开头 读取方式不同
	public static readonly string PathURLForWWW = Application.streamingAssetsPath + "/";

}
