// Stand-in for the Unity engine, which no registry serves: only the members that the game's
// scripts and the example call, each doing its plain work. It is not the engine.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// In this stub only the name with "(Clone)", the tag and the position are copied, with no
        /// components. Unity's Instantiate clones the whole object with its components.
        /// </summary>
        public static GameObject Instantiate(GameObject original)
        {
            GameObject clone = new GameObject(original.name + "(Clone)");
            clone.tag = original.tag;
            clone.transform.position = original.transform.position;
            return clone;
        }

        /// <summary>
        /// This stub removes the object at once without calling OnDestroy. Unity destroys it after
        /// the current Update loop and calls OnDestroy on its scripts.
        /// </summary>
        public static void Destroy(GameObject obj)
        {
            GameObject.all.Remove(obj);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Collider : Component
    {
    }

    public class GameObject : Object
    {
        // The scene: every object in it.
        public static List<GameObject> all = new List<GameObject>();
        public string tag = "Untagged";
        public bool activeSelf = true;
        public List<Component> components = new List<Component>();
        public Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            all.Add(this);
        }

        public bool activeInHierarchy
        {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public static GameObject Find(string name)
        {
            return all.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
    }

    public class Transform : Component
    {
        public Vector3 position;
        /// <summary>
        /// Angles are kept raw here, so -90 stays -90. Unity's eulerAngles getter returns each
        /// angle within 0 to 360.
        /// </summary>
        public Vector3 eulerAngles;
        public Transform parent;

        public Transform Find(string name)
        {
            return GameObject.all.FirstOrDefault(g => g.transform.parent == this && g.name == name)?.transform;
        }

        // Rotates by eulerAngles in degrees: about z, then x, then y.
        public Vector3 TransformDirection(Vector3 direction)
        {
            double ax = eulerAngles.x * Math.PI / 180, ay = eulerAngles.y * Math.PI / 180, az = eulerAngles.z * Math.PI / 180;
            double x = direction.x * Math.Cos(az) - direction.y * Math.Sin(az);
            double y = direction.x * Math.Sin(az) + direction.y * Math.Cos(az);
            double z = y * Math.Sin(ax) + direction.z * Math.Cos(ax);
            y = y * Math.Cos(ax) - direction.z * Math.Sin(ax);
            return new Vector3((float)(x * Math.Cos(ay) + z * Math.Sin(ay)), (float)y, (float)(z * Math.Cos(ay) - x * Math.Sin(ay)));
        }
    }

    public struct Vector3
    {
        public static Vector3 forward = new Vector3(0, 0, 1);
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public static class Input
    {
        // Set by the player for one frame.
        public static Dictionary<string, float> axes = new Dictionary<string, float>();

        /// <summary>
        /// An axis that was never set gives 0 here. Unity throws for an axis that is not set up in
        /// its input settings.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            return axes.GetValueOrDefault(axisName);
        }
    }

    public struct RaycastHit
    {
        public Collider collider;
    }

    public static class Physics
    {
        // Every collider is a sphere of radius 0.5 around its object; every object is on layer 0.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            double length = Math.Sqrt(direction.x * direction.x + direction.y * direction.y + direction.z * direction.z);
            double nearest = maxDistance;
            foreach (GameObject g in GameObject.all.Where(g => g.activeInHierarchy && (layerMask & 1) != 0))
            {
                double x = g.transform.position.x - origin.x, y = g.transform.position.y - origin.y, z = g.transform.position.z - origin.z;
                double along = (x * direction.x + y * direction.y + z * direction.z) / length;
                double off = x * x + y * y + z * z - along * along;
                double distance = along - Math.Sqrt(0.25 - off);
                if (g.GetComponent<Collider>() != null && off <= 0.25 && distance >= 0 && distance <= nearest)
                {
                    nearest = distance;
                    hitInfo.collider = g.GetComponent<Collider>();
                }
            }
            return hitInfo.collider != null;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text = "";
    }

    public class InputField : MonoBehaviour
    {
        public string text = "";
    }
}
