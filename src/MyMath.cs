/*
 * Math helpers that share one Random instance and treat angle zero as pointing up (negative Y),
 * plus a plain record of slide show state.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Bed_Time_Nursery_Rhymes
{
    static class MyMath
    {
        private static Random randomize = new Random();

        /// <summary>
        /// Atan2(X, -Y) measures clockwise from up, so (1,0) gives pi/2.
        /// </summary>
        public static float GetAngle(Vector2 Vector) { return (float)Math.Atan2(Vector.X, -Vector.Y); }

        /// <summary>
        /// Inverse of GetAngle: angle 0 yields (0,-1).
        /// </summary>
        public static Vector2 GetVector(float Angle) { return new Vector2((float)Math.Sin(Angle), -(float)Math.Cos(Angle)); }

        public static Vector2 PointTo(Vector2 Source, Vector2 Target)
        {
            Target -= Source;
            Target.Normalize();
            return Target;
        }

        public static int GetRandomInteger(int Min, int Max)
        {
            // Next excludes its upper bound, so adding one makes Max inclusive: (1,6) returns 1
            // through 6.
            return randomize.Next(Min, Max + 1);
        }

        public static double GetRandomDouble()
        {
            return randomize.NextDouble();
        }
    }

    class slide_show
    {
        public bool Show_Bar;
        public int Current_Frame;
        public int Next_Frame;
        public int Counter;
        public int Transition;
        public int Transition_Max = 60;
        public int Speed;
        public float Y;
        public float Target_Y;
        public List<int> Frames;
    }
}
