/*
 * Entity is the base behaviour for a creature that walks along waypoint paths and runs at most one
 * state at a time as a coroutine. StartState stops any running state, pushes the state's name to
 * the HUD, and wraps the routine in StateRoutine; OnExit pops that name again. BeginFollowPath
 * keeps one walking coroutine in moveCoroutine, and StopCurrentState ends both the state and the
 * walk. The Occupy property keeps a Pile's Occupier in step with this entity. Start must run
 * first, because it creates the HUDView that every state uses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Script
{
    public class Entity : MonoBehaviour
    {
        [HideInInspector] public float MoveSpeed = 2f;
        [HideInInspector] public float RotateSpeed = 1f;
        public bool Defeated;

        public State CurrentState;
        /// <summary>
        /// Holds the single active walk started by BeginFollowPath; it is null whenever no walk is
        /// running.
        /// </summary>
        protected Coroutine moveCoroutine;

        /// <summary>
        /// Reports None while no state is running, so callers need no null check on CurrentState.
        /// </summary>
        public EntityStateType EntityState { get { return CurrentState == null ? EntityStateType.None : CurrentState.Type; } }

        /// <summary>
        /// 生物的血量
        /// </summary>
        public float Hp;

        public Vector3 GoalPosition;

        public Entity Attacking;
        public int Id;

        public bool Die;

        public Pile occupy;
        /// <summary>
        /// Changing the pile frees the old one only if this entity is still its occupier, so
        /// another claimant is not wiped out. The new pile is then claimed. Setting the same pile
        /// again does nothing, and setting null just frees the old one.
        /// </summary>
        public Pile Occupy
        {
            set {
                if (value == occupy) return;
                //判断当前资源地的占用者是不是这只海盗
                if (occupy != null && occupy.Occupier == this)
                    occupy.Occupier = null;
                occupy = value;
                if (occupy != null)
                    occupy.Occupier = this;
                occupy = value;
            }
            get { return occupy; }
        }

        public GameObject DebugHelper;

        public Transform HUD;

        public LineRenderer DebugGoal;

        public EntityHUD HUDView;

        public Animator Animator;

        protected virtual void Start()
        {
            // Objects whose name contains "baby" skip the goal line, so only the others need
            // DebugHelper with a LineRenderer assigned.
            if (!gameObject.name.Contains("baby"))
            {
                //设定debuggoal
                DebugGoal = DebugHelper.GetComponent<LineRenderer>();
                // Both ends start at the entity's own position, so the goal line begins with zero
                // length.
                DebugGoal.SetPositions(new Vector3[] { transform.position, transform.position });
            }
           

            // Each entity gets its own HUD instance under the main canvas; being the first sibling
            // draws it behind the canvas's other children.
            var hudObject = Instantiate(Resources.Load<GameObject>("PirateHUD"));
            hudObject.name = name;
            hudObject.transform.SetParent(GameManager.Main.Canvas.transform);
            hudObject.transform.SetAsFirstSibling();
            hudObject.SetActive(true);
            HUDView = hudObject.GetComponent<EntityHUD>();
            HUDView.SetRoot(this, HUD);
        }

        /// <summary>
        /// Only one walk runs at a time: a walk already running is stopped before the new one
        /// starts. The returned coroutine lets a state routine yield until the walk ends.
        /// </summary>
        public Coroutine BeginFollowPath(List<Vector3> path, Func<bool> pred = null)
        {
            //停止当前的跟随路径
            if (moveCoroutine != null)
            {
                StopCoroutine(moveCoroutine);
                moveCoroutine = null;
            }
            //开始跟随给定的路径
            moveCoroutine = StartCoroutine(FollowPathRoutine(path, pred));
            return moveCoroutine;
        }

        /// <summary>
        /// path[0] is taken as the starting point, and the path must hold at least one point. With
        /// a single point, the routine only sets GoalPosition and the Speed parameter, then resets
        /// Speed to 0.
        /// </summary>
        IEnumerator FollowPathRoutine(List<Vector3> path, Func<bool> pred)
        {
            //设置目标点
            GoalPosition = path[path.Count - 1];
            //设置动画过渡速度（状态机中的转移状态依赖该参数的变化）
            Animator.SetFloat("Speed", MoveSpeed);
            // Index 1 is the first real target, since path[0] is where the entity already stands.
            int pathIndex = 1;
            while (pathIndex < path.Count)
            {
                //计算此帧以最大速度移动时的移动距离
                float moveDis = MoveSpeed * Time.deltaTime;
                Vector3 current = transform.position;
                Vector3 target;
                //先判断要达到的点和当前位置y值差距较小时，将y值赋为相同值
                if (Mathf.Abs(current.y - path[pathIndex].y) < 0.2f)
                {
                    target = new Vector3(path[pathIndex].x, current.y, path[pathIndex].z);
                    yield return RotateRoutine(new Vector3(target.x, current.y, target.z));
                    gameObject.transform.LookAt(new Vector3(target.x, current.y, target.z));
                }
                //判断如果要达到的点和当前位置y值差距较大时，说明需要爬楼梯，此时目标位置的y值为楼梯的y值
                else if (Utils.XZSquaredDistance(current - path[pathIndex]) > 0.5f)
                {
                    target = path[pathIndex];
                    yield return RotateRoutine(target);
                    gameObject.transform.LookAt(target);
                }
                else
                {
                    Animator.SetBool("IsClimbing", true);
                    target = path[pathIndex];
                }

                // The direction is fixed once per waypoint; each frame then adds one step along
                // it.
                Vector3 moveVector = Vector3.Normalize(target - transform.position);//获取目标点的单位方向向量
                //距离目标位置距离大于（双倍速度移动的距离）的情况下将物体向目标方向移动矢量值大小，最后移动到目标点
                while ((target - transform.position).sqrMagnitude > 2 * moveDis * moveDis)
                {
                    transform.position += moveVector * moveDis;
                    yield return null;
                    // The step is recomputed each frame, so speed stays per-second when the frame
                    // time changes.
                    moveDis = MoveSpeed * Time.deltaTime;
                }
                transform.position = target;
                pathIndex++;
                Animator.SetBool("IsClimbing", false);
                yield return null;
                //若有判定条件且条件不满足时，退出当前状态
                if (pred != null && !pred())
                {
                    moveCoroutine = null;
                    Animator.SetFloat("Speed", 0);
                    StopCurrentState();
                    yield break;
                }
            }
            moveCoroutine = null;
            Animator.SetFloat("Speed", 0);
        }

        /// <summary>
        /// Each frame the entity turns a fraction deltaTime*RotateSpeed of the remaining angle
        /// toward the target, until it is within 5 degrees. The caller's LookAt then snaps the
        /// rest. If the target equals the current position, it exits at once, because there is no
        /// direction to look toward.
        /// </summary>
        IEnumerator RotateRoutine(Vector3 toPos)
        {
            float diffAngle = 1f;//差值角度
            do
            {
                //十分接近时退出当前的转向状态
                if (toPos == transform.position)
                    break;
                //获取要转向的角度
                Quaternion targetRotation = Quaternion.LookRotation(toPos - transform.position);
                //Lerp：给定两个位置和一个中间参数，在两个位置里面差值计算出一个位置来，当中间参数为0时对应第一个位置，为1时对应第二个位置，获取插值使物体朝向目标方向
                transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, Time.deltaTime * RotateSpeed);

                diffAngle = Mathf.Abs(Quaternion.Angle(transform.rotation, targetRotation));
                yield return null;
            } while (diffAngle > 5f);
        }

        /// <summary>
        /// 开始某状态的操作
        /// </summary>
        /// <param name="type"></param>
        /// <param name="routine"></param>
        /// <param name="onExit"></param>
        public void StartState(EntityStateType type, IEnumerator routine, Action onExit = null, Action onCancel = null)
        {
            // Stopping first runs the old state's OnExit and OnCancel if it had not finished, so
            // its HUD entry is popped before the new one is pushed.
            StopCurrentState();
            State state = new State
            {
                Entity = this,
                Type = type,
                OnExit = () =>
                {
                    if (onExit != null)
                        onExit();
                    HUDView.PopState();
                }
            };
            HUDView.PushState(state.Type.ToString());
            state.OnCancel = onCancel;
            // StartCoroutine runs StateRoutine up to its first yield at once, so CurrentState is
            // already set when this method returns.
            state.Coroutine = StartCoroutine(StateRoutine(state, routine));
        }

        /// <summary>
        /// 结束当前状态的操作
        /// </summary>
        public void StopCurrentState()
        {
            if (CurrentState == null)
                return;
            // Stop runs before CurrentState is cleared, so its callbacks still see this state as
            // current.
            CurrentState.Stop();
            CurrentState = null;
            // A walk runs in its own coroutine: it stops with the state that started it.
            if (moveCoroutine != null)
            {
                StopCoroutine(moveCoroutine);
                moveCoroutine = null;
            }
        }

        /// <summary>
        /// CurrentState is cleared before OnExit, so an OnExit that calls StartState finds no state
        /// to stop. Finished is set first, so a later Stop call will not run OnExit a second time.
        /// </summary>
        IEnumerator StateRoutine(State state, IEnumerator routine)
        {
            CurrentState = state;
            yield return routine;
            state.Finished = true;
            CurrentState = null;
            if (state.OnExit != null)
                state.OnExit();
        }
    }

    public class State
    {
        public Entity Entity;
        public EntityStateType Type;

        public Coroutine Coroutine;
        public Action OnExit;
        public Action OnCancel;

        /// <summary>
        /// 标记是否结束了
        /// </summary>
        public bool Finished;
        /// <summary>
        /// 结束当前状态，如果Finished还未标记，则依次回调OnExit和OnCancel
        /// </summary>
        public void Stop()
        {
            // The coroutine is stopped even for a finished state; the callbacks run only when it
            // had not finished on its own.
            Entity.StopCoroutine(Coroutine);
            if (Finished)
                return;
            if (OnExit != null)
                OnExit();
            if (OnCancel != null)
                OnCancel();
        }
    }
}
