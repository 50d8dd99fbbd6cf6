using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace XNACommon
{
    /// <summary>
    /// One timed camera pose of a track.
    /// </summary>
    public class CameraTrackNode
    {
        public Vector3 mPos;
        public Vector3 mTarget;
        public float mTime;
    }

    /// <summary>
    /// The nodes of a camera track, in time order; CameraTrack saves and loads it as XML.
    /// </summary>
    public class CameraTrackData
    {
        public List<CameraTrackNode> maNodes = new List<CameraTrackNode>();

        public void AddNode(Vector3 lPos, Vector3 lTarget, float lrTime)
        {
            CameraTrackNode lNode = new CameraTrackNode();
            lNode.mPos = lPos;
            lNode.mTarget = lTarget;
            lNode.mTime = lrTime;
            maNodes.Add(lNode);
        }
    }
}
