// Stand-in for UnityEngine.AI's NavMeshAgent: a plain engine replacement written from src/'s callers.
// There is no navigation mesh: the agent walks straight towards its destination at its speed.
namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        private Vector3 target;
        private bool hasTarget;

        public float speed { get; set; } = 3.5f;
        public Vector3 destination => hasTarget ? target : transform.position;

        public bool SetDestination(Vector3 target)
        {
            this.target = target;
            hasTarget = true;
            return true;
        }

        private void OnDisable() => hasTarget = false;

        private void Update()
        {
            if (!hasTarget) return;
            float left = Vector3.Distance(transform.position, target);
            if (left > 0) transform.position = Vector3.MoveTowards(transform.position, target, Mathf.Min(speed * Time.deltaTime, left));
        }
    }
}
