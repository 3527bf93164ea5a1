using UnityEngine;

// Một tư thế của end effector: vị trí và hướng trong không gian world
[System.Serializable]
public class Frame
{
    public Vector3 Position;
    public Quaternion Rotation;

    public Frame(Vector3 position, Quaternion rotation)
    {
        Position = position;
        Rotation = rotation;
    }
}
