using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Sinh đường đi thẳng giữa hai frame
public class MotionPlanner
{
    // The path starts on `from` and ends exactly on `to`, with `steps` frames in all. Positions are
    // lerped and rotations slerped at even progress 0, 1/(steps-1), ..., 1.
    public List<Frame> GeneratePath(Frame from, Frame to, int steps)
    {
        var path = new List<Frame>();
        for (int i = 0; i < steps - 1; i++)
        {
            float u = (float)i / (steps - 1);
            path.Add(new Frame(
                Vector3.Lerp(from.Position, to.Position, u),
                Quaternion.Slerp(from.Rotation, to.Rotation, u)));
        }
        path.Add(to);
        return path;
    }

    // Giữ nguyên một frame trong count bước
    public Frame[] RepeatFrame(Frame frame, int count)
    {
        return Enumerable.Repeat(frame, count).ToArray();
    }
}
