// Stand-in for UnityEngine's Mathf: Unity's float maths helpers (degrees constants, clamping, lerps,
// banker's rounding like Mathf.Round, angle helpers and the critically damped SmoothDamp).
namespace UnityEngine
{
    public static class Mathf
    {
        public const float PI = 3.14159274F;
        public const float Infinity = float.PositiveInfinity;
        public const float Deg2Rad = PI * 2F / 360F;
        public const float Rad2Deg = 1F / Deg2Rad;
        public static readonly float Epsilon = float.Epsilon;

        public static float Sin(float f) => System.MathF.Sin(f);
        public static float Cos(float f) => System.MathF.Cos(f);
        public static float Sqrt(float f) => System.MathF.Sqrt(f);

        public static float Abs(float f) => System.Math.Abs(f);
        public static float Min(float a, float b) => a < b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;

        // Mathf.Round rounds halves to the even number, as System.Math.Round does by default.
        public static float Round(float f) => System.MathF.Round(f);
        public static float Ceil(float f) => System.MathF.Ceiling(f);
        public static float Floor(float f) => System.MathF.Floor(f);
        public static int RoundToInt(float f) => (int)System.MathF.Round(f);
        public static int CeilToInt(float f) => (int)System.MathF.Ceiling(f);
        public static int FloorToInt(float f) => (int)System.MathF.Floor(f);

        public static float Clamp(float value, float min, float max)
        {
            if (value < min)
            {
                return min;
            }
            return value > max ? max : value;
        }

        public static int Clamp(int value, int min, int max)
        {
            if (value < min)
            {
                return min;
            }
            return value > max ? max : value;
        }

        public static float Clamp01(float value) => Clamp(value, 0F, 1F);

        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float LerpUnclamped(float a, float b, float t) => a + (b - a) * t;

        /// <summary>True when the two differ by less than a millionth of the larger (or a few Epsilons).</summary>
        public static bool Approximately(float a, float b)
        {
            return Abs(b - a) < Max(0.000001F * Max(Abs(a), Abs(b)), Epsilon * 8F);
        }

        /// <summary>Wraps t into [0, length].</summary>
        public static float Repeat(float t, float length)
        {
            return Clamp(t - Floor(t / length) * length, 0F, length);
        }

        /// <summary>Shortest signed difference from current to target in degrees, in (-180, 180].</summary>
        public static float DeltaAngle(float current, float target)
        {
            float delta = Repeat(target - current, 360F);
            if (delta > 180F)
            {
                delta -= 360F;
            }
            return delta;
        }

        /// <summary>Critically damped spring towards target (smoothTime is roughly the time to get there).</summary>
        public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime,
            float maxSpeed, float deltaTime)
        {
            // Unity also has overloads that default maxSpeed to Infinity and deltaTime to
            // Time.deltaTime. This stub has only the full form, so callers must pass both.
            smoothTime = Max(0.0001F, smoothTime);
            float omega = 2F / smoothTime;
            float x = omega * deltaTime;
            float decay = 1F / (1F + x + 0.48F * x * x + 0.235F * x * x * x);
            float goal = target;
            float maxChange = maxSpeed * smoothTime;
            float change = Clamp(current - target, -maxChange, maxChange);
            target = current - change;
            float temp = (currentVelocity + omega * change) * deltaTime;
            currentVelocity = (currentVelocity - omega * temp) * decay;
            float output = target + (change + temp) * decay;
            // Never overshoot the goal.
            if (goal - current > 0F == output > goal)
            {
                output = goal;
                // Unity sets the velocity here to (output - goal) / deltaTime. That is also 0,
                // except when deltaTime is 0 and current already equals goal: Unity then gives
                // NaN, while this stub gives 0.
                currentVelocity = 0F;
            }
            return output;
        }

        public static float SmoothDampAngle(float current, float target, ref float currentVelocity, float smoothTime,
            float maxSpeed, float deltaTime)
        {
            target = current + DeltaAngle(current, target);
            return SmoothDamp(current, target, ref currentVelocity, smoothTime, maxSpeed, deltaTime);
        }

        public static float GammaToLinearSpace(float value)
        {
            if (value <= 0.04045F)
            {
                return value / 12.92F;
            }
            return System.MathF.Pow((value + 0.055F) / 1.055F, 2.4F);
        }
    }
}
