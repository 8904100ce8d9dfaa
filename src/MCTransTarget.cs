/// <summary>
/// One tween step: the value to reach, then an optional hold time.
/// </summary>
public class MCTransTarget
    {
        public float Target;
        public float? Delay;

        public MCTransTarget(float target, float? delay)
        {
            this.Target = target;
            Delay = delay;
        }
    }
