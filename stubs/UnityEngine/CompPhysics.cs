// Stand-in for UnityEngine physics: LayerMask (built-in layer names), Ray, RaycastHit, Collider and
// Physics.Raycast (a ray against the world boxes of the active colliders), and a Rigidbody2D that turns its object about the z axis
// by its angular velocity each frame, with angular drag, torque and sleeping. The one collision simulated is
// a turning body's own CircleCollider2D sweeping past another one (a wheel's peg past a needle): an
// inelastic knock that raises OnCollisionEnter2D on the body's object.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly string[] LayerNames = CreateLayerNames();

        [SerializeField] private int _mask;

        public int value
        {
            get => _mask;
            set => _mask = value;
        }

        public static implicit operator int(LayerMask mask) => mask._mask;

        public static implicit operator LayerMask(int mask) => new LayerMask { _mask = mask };

        /// <summary>The layer's index, or -1 for a name no layer has.</summary>
        public static int NameToLayer(string layerName)
        {
            return Array.IndexOf(LayerNames, layerName);
        }

        private static string[] CreateLayerNames()
        {
            var names = new string[32];
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            return names;
        }
    }

    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 origin { get; }

        public Vector3 direction { get; }
    }

    public struct RaycastHit
    {
        /// <summary>From the ray's origin to the point hit.</summary>
        public float distance { get; set; }
    }

    public class Collider : Component
    {
        [SerializeField] private bool _enabled = true;
        [SerializeField] private Vector3 _center;
        [SerializeField] private Vector3 _size = Vector3.one;

        internal bool IsEnabled => _enabled;

        /// <summary>The world-space box round the collider's local box (serialized _center and _size).</summary>
        internal Bounds WorldBounds
        {
            get
            {
                var local = new Bounds(_center, _size);
                if (transform == null)
                {
                    return local;
                }
                var min = local.min;
                var max = local.max;
                var result = new Bounds(transform.TransformPoint(min), Vector3.zero);
                for (var i = 1; i < 8; i++)
                {
                    var corner = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
                    result.Encapsulate(new Bounds(transform.TransformPoint(corner), Vector3.zero));
                }
                return result;
            }
        }
    }

    public static class Physics
    {
        /// <summary>The nearest enabled, active collider whose box the ray enters (a ray starting inside a box does not hit it).</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = default;
            var best = float.PositiveInfinity;
            foreach (var collider in Object.FindObjectsOfType<Collider>().Where(c => c.IsEnabled))
            {
                if (TryEnter(ray, collider.WorldBounds, out var distance) && distance < best)
                {
                    best = distance;
                    hitInfo = new RaycastHit { distance = distance };
                }
            }
            return !float.IsPositiveInfinity(best);
        }

        private static bool TryEnter(Ray ray, Bounds box, out float distance)
        {
            distance = 0f;
            var near = float.NegativeInfinity;
            var far = float.PositiveInfinity;
            var o = ray.origin;
            var d = ray.direction;
            var lo = box.min;
            var hi = box.max;
            for (var axis = 0; axis < 3; axis++)
            {
                var origin = axis == 0 ? o.x : axis == 1 ? o.y : o.z;
                var dir = axis == 0 ? d.x : axis == 1 ? d.y : d.z;
                var min = axis == 0 ? lo.x : axis == 1 ? lo.y : lo.z;
                var max = axis == 0 ? hi.x : axis == 1 ? hi.y : hi.z;
                if (Math.Abs(dir) < 1e-9f)
                {
                    if (origin < min || origin > max)
                    {
                        return false;
                    }
                    continue;
                }
                var t1 = (min - origin) / dir;
                var t2 = (max - origin) / dir;
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            if (near > far || near <= 0f)
            {
                return false;
            }
            distance = near;
            return true;
        }
    }

    public enum ForceMode2D
    {
        Force = 0,
        Impulse = 1
    }

    /// <summary>Handed to OnCollisionEnter2D when a turning body's circle knocks another.</summary>
    public class Collision2D
    {
    }

    /// <summary>A circle of _radius round its object's position (x and y of the world).</summary>
    public class CircleCollider2D : Component
    {
        [SerializeField] private float _radius = 0.5f;

        internal float WorldRadius => _radius * Math.Abs(transform.lossyScale.x);
    }

    public class Rigidbody2D : Component
    {
        private const float SleepSpeed = 2f;
        private const float TimeToSleep = 0.5f;
        private static readonly HashSet<Rigidbody2D> AwakeBodies = new HashSet<Rigidbody2D>();

        [SerializeField] private float _inertia = 1f;
        [SerializeField] private float _angularDrag = 0.05f;
        [NonSerialized] private float _angularVelocity;
        [NonSerialized] private float _torque;
        [NonSerialized] private float _slowFor;

        static Rigidbody2D()
        {
            PlayerLoop.LateTick += StepAll;
        }

        /// <summary>Degrees per second, counter-clockwise about z.</summary>
        public float angularVelocity
        {
            get => _angularVelocity;
            set
            {
                _angularVelocity = value;
                Wake();
            }
        }

        public float angularDrag
        {
            get => _angularDrag;
            set => _angularDrag = Math.Max(0f, value);
        }

        /// <summary>Force: applied over the next step; Impulse: changes the angular velocity at once (torque / inertia, in radians).</summary>
        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Impulse)
            {
                _angularVelocity += torque / _inertia * Mathf.Rad2Deg;
            }
            else
            {
                _torque += torque;
            }
            Wake();
        }

        private void Wake()
        {
            _slowFor = 0f;
            AwakeBodies.Add(this);
        }

        private void Step(float deltaTime)
        {
            _angularVelocity += _torque / _inertia * Mathf.Rad2Deg * deltaTime;
            _torque = 0f;
            _angularVelocity *= 1f / (1f + deltaTime * _angularDrag);
            // The step turns up to each knock, then on at the speed the knock leaves, so where the body comes
            // to rest does not hang on where the frames fall.
            var left = deltaTime;
            while (left > 0f)
            {
                var turn = _angularVelocity * left;
                var struck = NextKnock(turn, out var bearing);
                if (struck == null)
                {
                    transform.rotation = Quaternion.Euler(0f, 0f, turn) * transform.rotation;
                    break;
                }
                transform.rotation = Quaternion.Euler(0f, 0f, bearing) * transform.rotation;
                left -= left * bearing / turn;
                Knock(struck.GetComponentInParent<Rigidbody2D>());
            }
            _slowFor = Math.Abs(_angularVelocity) < SleepSpeed ? _slowFor + deltaTime : 0f;
            if (_slowFor >= TimeToSleep)
            {
                _angularVelocity = 0f;
                AwakeBodies.Remove(this);
            }
        }

        /// <summary>The first other circle that this turn (degrees about the body's position) carries one of the
        /// body's own circles across, at a distance where the two touch; bearing: the turn up to it.</summary>
        private CircleCollider2D NextKnock(float turn, out float bearing)
        {
            CircleCollider2D struck = null;
            bearing = turn;
            foreach (var own in GetComponentsInChildren<CircleCollider2D>())
            {
                foreach (var other in Object.FindObjectsOfType<CircleCollider2D>().Where(o => o.GetComponentInParent<Rigidbody2D>() != this))
                {
                    var p = own.transform.position - transform.position;
                    var q = other.transform.position - transform.position;
                    var gap = Math.Abs(Mathf.Sqrt(p.x * p.x + p.y * p.y) - Mathf.Sqrt(q.x * q.x + q.y * q.y));
                    var angle = (float)((Math.Atan2(q.y, q.x) - Math.Atan2(p.y, p.x)) * Mathf.Rad2Deg);
                    angle = (angle % 360f + 540f) % 360f - 180f;
                    // A circle just knocked lies on the other's bearing (angle about 0): it is not knocked again.
                    if (gap <= own.WorldRadius + other.WorldRadius && Math.Abs(angle) > 1e-3f && Math.Sign(angle) == Math.Sign(turn) &&
                        Math.Abs(angle) <= Math.Abs(bearing))
                    {
                        struck = other;
                        bearing = angle;
                    }
                }
            }
            return struck;
        }

        /// <summary>Inelastic knock: the angular momentum is shared with the other body's inertia (a collider
        /// on no body does not give way and stops the turn); the other body is not set turning.</summary>
        private void Knock(Rigidbody2D other)
        {
            _angularVelocity *= other == null ? 0f : _inertia / (_inertia + other._inertia);
            var collision = new Collision2D();
            foreach (var behaviour in GetComponents<MonoBehaviour>())
                Engine.Send(behaviour, "OnCollisionEnter2D", collision);
        }

        private static void StepAll()
        {
            var deltaTime = Time.deltaTime;
            foreach (var body in AwakeBodies.ToList())
            {
                if (body == null)
                {
                    AwakeBodies.Remove(body);
                    continue;
                }
                if (deltaTime > 0f && body.gameObject.activeInHierarchy)
                {
                    body.Step(deltaTime);
                }
            }
        }
    }
}
