// Stand-in for Unity's animation module (UnityEngine): the Animator keeps its parameters and
// layer weights; its controller is blank, so it runs no states, never transitions and moves nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        // Bools, ints, floats and triggers share one table, as in Unity (GetBool reads a trigger).
        // Triggers stay set until ResetTrigger: a blank controller has no transition to consume them.
        readonly Dictionary<string, float> _parameters = new Dictionary<string, float>();
        readonly Dictionary<int, float> _layerWeights = new Dictionary<int, float>();
        [SerializeField] RuntimeAnimatorController _controller;
        [SerializeField] bool _applyRootMotion;
        [SerializeField] float _speed = 1f;

        public RuntimeAnimatorController runtimeAnimatorController { get => _controller; set => _controller = value; }
        public bool applyRootMotion { get => _applyRootMotion; set => _applyRootMotion = value; }
        public float speed { get => _speed; set => _speed = value; }
        public Vector3 deltaPosition => Vector3.zero;

        public void SetBool(string name, bool value) => _parameters[name] = value ? 1f : 0f;
        public bool GetBool(string name) => Get(name) != 0f;
        public void SetFloat(string name, float value) => _parameters[name] = value;
        public float GetFloat(string name) => Get(name);
        public void SetInteger(string name, int value) => _parameters[name] = value;
        public int GetInteger(string name) => (int)Get(name);
        public void SetTrigger(string name) => _parameters[name] = 1f;
        public void ResetTrigger(string name) => _parameters[name] = 0f;

        float Get(string name) => _parameters.TryGetValue(name, out float v) ? v : 0f;

        // The base layer's weight is 1, the others' 0 until set.
        public void SetLayerWeight(int layerIndex, float weight) => _layerWeights[layerIndex] = weight;
        public float GetLayerWeight(int layerIndex) => _layerWeights.TryGetValue(layerIndex, out float w) ? w : layerIndex == 0 ? 1f : 0f;

        public bool IsInTransition(int layerIndex) => false;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => default;

        // Back to the controller's defaults: parameters and layer weights cleared.
        public void Rebind()
        {
            _parameters.Clear();
            _layerWeights.Clear();
        }

        // Evaluates the blank controller: nothing to advance.
        public void Update(float deltaTime) { }
    }

    // A blank state: no name, length 0.
    public struct AnimatorStateInfo
    {
        public float length => 0f;
        public bool IsName(string name) => false;
    }
}
