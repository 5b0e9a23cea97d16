// The Game scene's prefabs and assets, as the project's prefab files would hold them: the balls,
// the four zombies with their animator controllers, the HP gauges, the gimmick items, the effects,
// the telops (registered at the Resources paths TelopManager loads) and the blob shadow
// (Prefabs/GameModel_Shadow), plus the layers and tags they sit on and blank placeholder art.
// Every prefab is built in the engine stand-in's asset mode (Engine.Prefab), so it lives outside
// the scene until ObjectPool / Instantiate copies it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Es.InkPainter;
using QuavoNor;

public static class GamePrefabs
{
    // ---- layers (project settings) -------------------------------------------------------
    public const int LayerWall = 8;
    public const int LayerEnemy = 9;
    public const int LayerBall = 10;
    public const int LayerLaserBall = 11;
    public const int LayerLaserHit = 12;
    public const int LayerGimmick = 13;
    public const int LayerFloor = 14;
    public const int LayerExplosion = 15;
    public const int LayerRoller = 16;

    // Telop prefab paths under Resources (TelopManager.telopList; list order = TelopManager.Type).
    public const string TelopTurnStartPath = "Prefabs/Telop/Telop_TurnStart";
    public const string TelopGameOverPath = "Prefabs/Telop/Telop_GameOver";
    public const string TelopGameEndPath = "Prefabs/Telop/Telop_GameEnd";
    public const string ShadowPath = "Prefabs/GameModel_Shadow";

    /// <summary>
    /// Names the layers and sets which pairs never touch: balls pass through balls, the laser
    /// ball through enemies (its LaserHit child still reaches them), items, explosions and the
    /// roller only meet what their triggers are for.
    /// </summary>
    public static void SetupLayers()
    {
        LayerMask.SetLayerName(LayerWall, "Wall");
        LayerMask.SetLayerName(LayerEnemy, "Enemy");
        LayerMask.SetLayerName(LayerBall, "Ball");
        LayerMask.SetLayerName(LayerLaserBall, "LaserBall");
        LayerMask.SetLayerName(LayerLaserHit, "LaserHit");
        LayerMask.SetLayerName(LayerGimmick, "Gimmick");
        LayerMask.SetLayerName(LayerFloor, "Floor");
        LayerMask.SetLayerName(LayerExplosion, "Explosion");
        LayerMask.SetLayerName(LayerRoller, "Roller");

        int[] all = { LayerWall, LayerEnemy, LayerBall, LayerLaserBall, LayerLaserHit, LayerGimmick, LayerFloor, LayerExplosion, LayerRoller };
        // pairs that do touch; every other pair among the layers above is ignored
        var touch = new HashSet<(int, int)>
        {
            (LayerBall, LayerWall), (LayerBall, LayerEnemy), (LayerBall, LayerGimmick), (LayerBall, LayerFloor),
            (LayerLaserBall, LayerWall), (LayerLaserBall, LayerGimmick), (LayerLaserBall, LayerFloor),
            (LayerLaserHit, LayerEnemy),
            (LayerExplosion, LayerEnemy),
            (LayerRoller, LayerEnemy),
        };
        foreach (int a in all)
            foreach (int b in all)
            {
                bool t = touch.Contains((a, b)) || touch.Contains((b, a));
                Physics.IgnoreLayerCollision(a, b, !t);
            }
    }

    // ---- placeholder art -----------------------------------------------------------------

    /// <summary>A blank material of one colour.</summary>
    public static Material Mat(string name, Color color)
    {
        var m = new Material();
        m.name = name;
        m.color = color;
        return m;
    }

    /// <summary>A unit quad mesh (four corners with uv), the placeholder model.</summary>
    static Mesh Quad(string name)
    {
        var mesh = new Mesh();
        mesh.name = name;
        mesh.uv = new Vector2[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
        return mesh;
    }

    /// <summary>A child (or the object itself) drawn with a blank mesh and the given materials.</summary>
    public static MeshRenderer Model(GameObject go, params Material[] materials)
    {
        go.AddComponent<MeshFilter>().mesh = Quad(go.name);
        var r = go.AddComponent<MeshRenderer>();
        r.materials = materials;
        return r;
    }

    static GameObject Child(string name, GameObject parent, Vector3 localPos)
    {
        var go = Kit.Obj(name, parent.transform);
        go.transform.localPosition = localPos;
        go.layer = parent.layer;
        return go;
    }

    // ---- balls ---------------------------------------------------------------------------

    /// <summary>
    /// The ball: tag Ball, a frictionless bouncing sphere (radius 0.5 in its own units; BallManager
    /// scales it to GameParam.BallSize), Ball and BallPainter with its trail brush. The laser ball
    /// adds a LaserHit trigger child whose LaserCollider points at the ball.
    /// </summary>
    public static GameObject Ball(bool laser)
    {
        return Engine.Prefab(() =>
        {
            var go = Kit.Obj(laser ? "LaserBall" : "Ball");
            go.tag = "Ball";
            go.layer = laser ? LayerLaserBall : LayerBall;
            var body = go.AddComponent<Rigidbody>();
            var col = go.AddComponent<SphereCollider>();
            col.radius = 0.5f;
            Model(go, Mat(laser ? "LaserBall" : "Ball", laser ? new Color(0.4f, 0.9f, 1f) : Color.white));
            var ball = Kit.Add<Ball>(go);
            var brush = new Brush { Scale = 0.05f, Color = new Color(0.5f, 0f, 0f, 0.8f) };
            Kit.Add<BallPainter>(go, ("brush", brush), ("divCount", 3), ("paintTime", 0.3f));
            if (laser)
            {
                var hit = Child("LaserHit", go, Vector3.zero);
                hit.tag = "LaserHit";
                hit.layer = LayerLaserHit;
                var hc = hit.AddComponent<SphereCollider>();
                hc.radius = 0.5f;
                hc.isTrigger = true;
                Kit.Add<LaserCollider>(hit, ("ParentBall", ball));
            }
            return go;
        });
    }

    // ---- enemies -------------------------------------------------------------------------

    /// <summary>
    /// The zombie animator: int State (0 idle, 1 walk, 2 dead, 3 damage, 4 joy, 5 fall,
    /// 6 landing), int Zombie (idle look), triggers Death, Death(Middle) and Damage. The death
    /// state carries EnemyAnimationState Anim=Dead and leaves to idle at its end; the boss adds
    /// the state its entry event plays.
    /// </summary>
    static RuntimeAnimatorController EnemyController(bool boss, float deadTime)
    {
        var c = new RuntimeAnimatorController();
        c.AddParameter("State", AnimatorControllerParameterType.Int);
        c.AddParameter("Zombie", AnimatorControllerParameterType.Int);
        c.AddParameter("Death", AnimatorControllerParameterType.Trigger);
        c.AddParameter("Death(Middle)", AnimatorControllerParameterType.Trigger);
        c.AddParameter("Damage", AnimatorControllerParameterType.Trigger);

        var dead = new EnemyAnimationState();
        dead.Anim = EnemyAnimType.Dead;

        c.AddState("idle", 1f, true);
        c.AddState("walk", 1f, true);
        c.AddState("dead", deadTime, false, dead);
        c.AddState("damage", 0.4f, false);
        c.AddState("joy", 1f, true);
        c.AddState("fall", 1f, true);
        c.AddState("landing", 0.4f, false);
        if (boss) c.AddState("GameModel_Zombie_Entry(Boss)", 2f, false);

        c.AddTransition("Any", "dead", false, AnimatorCondition.Trigger("Death"));
        c.AddTransition("Any", "dead", false, AnimatorCondition.Trigger("Death(Middle)"));
        // Damage from the live states only (and again from damage), so a hit never cuts the death short.
        foreach (var from in new[] { "idle", "walk", "damage", "joy", "landing" })
            c.AddTransition(from, "damage", false, AnimatorCondition.Trigger("Damage"));
        c.AddTransition("dead", "idle", true);
        c.AddTransition("damage", "idle", true);
        c.AddTransition("idle", "walk", false, AnimatorCondition.Int("State", 1));
        c.AddTransition("walk", "idle", false, AnimatorCondition.Int("State", 0));
        c.AddTransition("idle", "joy", false, AnimatorCondition.Int("State", 4));
        c.AddTransition("walk", "joy", false, AnimatorCondition.Int("State", 4));
        c.AddTransition("joy", "idle", false, AnimatorCondition.Int("State", 0));
        c.AddTransition("idle", "fall", false, AnimatorCondition.Int("State", 5));
        c.AddTransition("fall", "landing", false, AnimatorCondition.Int("State", 6));
        c.AddTransition("fall", "idle", false, AnimatorCondition.Int("State", 0));
        c.AddTransition("landing", "idle", true);
        if (boss) c.AddTransition("GameModel_Zombie_Entry(Boss)", "idle", true);
        return c;
    }

    /// <summary>
    /// A zombie: tag and layer Enemy, a solid BoxCollider one cell wide and deep in its own units
    /// (the prefab scale makes the middle zombie 2 and the boss 3 cells), the Animator and a model
    /// child whose renderer is EnemyBase.meshRenderer (the normal zombie's has two materials, the
    /// second tinted per period).
    /// </summary>
    static T Enemy<T>(string name, float scale, Color color, float deadTime, bool boss = false) where T : EnemyBase
    {
        var root = Engine.Prefab(() =>
        {
            var go = Kit.Obj(name);
            go.tag = "Enemy";
            go.layer = LayerEnemy;
            go.transform.localScale = Vector3.one * scale;
            var box = go.AddComponent<BoxCollider>();
            box.size = new Vector3(1f, 1.6f, 1f);
            box.center = new Vector3(0f, 0.8f, 0f);
            var anim = Kit.Animator(go, EnemyController(boss, deadTime));
            var model = Child("Model", go, Vector3.zero);
            var renderer = Model(model, Mat(name + "_Body", new Color(0.5f, 0.5f, 0.5f)), Mat(name + "_Skin", color));
            Kit.Add<T>(go, ("meshRenderer", renderer));
            return go;
        });
        return root.GetComponent<T>();
    }

    /// <summary>
    /// Sets the four zombie prefab fields that EnemyManager and the game's TestModelScene both
    /// hold (normalZombiePrefab, middleZombiePrefab, bossZombiePrefab, goldZombiePrefab).
    /// </summary>
    public static void SetZombies(Component target)
    {
        Kit.Set(target, "normalZombiePrefab", Enemy<EnemyZombieNormal>("NormalZombie", 1f, new Color(0.4f, 0.7f, 0.3f), 1.0f));
        Kit.Set(target, "middleZombiePrefab", Enemy<EnemyZombieMiddle>("MiddleZombie", 2f, new Color(0.3f, 0.5f, 0.3f), 1.5f));
        Kit.Set(target, "bossZombiePrefab", Enemy<EnemyZombieBoss>("BossZombie", 3f, new Color(0.5f, 0.2f, 0.2f), 2.0f, true));
        Kit.Set(target, "goldZombiePrefab", Enemy<EnemyZombieGold>("GoldZombie", 1f, new Color(1f, 0.8f, 0.1f), 1.2f));
    }

    /// <summary>An HP gauge: a back plate and two bars (the trailing back bar and the front bar).</summary>
    public static HpGauge Gauge(string name, float width)
    {
        var root = Engine.Prefab(() =>
        {
            var go = Kit.UI(name);
            var bg = Kit.Image("Bg", go.transform);
            bg.color = Color.black;
            var back = Kit.Image("BackBar", go.transform);
            back.color = Color.red;
            var front = Kit.Image("FrontBar", go.transform);
            front.color = new Color(0f, 1f, 0f);
            foreach (var img in new[] { bg, back, front })
                img.rectTransform.sizeDelta = new Vector2(width, 8f);
            Kit.Add<HpGauge>(go, ("bg", bg), ("backBar", back), ("frontBar", front),
                ("value", 0f), ("maxValue", 200f));
            return go;
        });
        return root.GetComponent<HpGauge>();
    }

    // ---- gimmick items -------------------------------------------------------------------

    /// <summary>The item animator: int State (0 idle) and the state "idle" that Setup plays.</summary>
    static RuntimeAnimatorController ItemController()
    {
        var c = new RuntimeAnimatorController();
        c.AddParameter("State", AnimatorControllerParameterType.Int);
        c.AddState("idle", 1f, true);
        return c;
    }

    /// <summary>
    /// The bomb: a trigger sphere (its radius set from GmkBomb.HitSize), the body and light
    /// meshes, the range marker, and the explosion child (trigger sphere tagged Explosion with a
    /// Rigidbody, off until the blast).
    /// </summary>
    public static GimmickBomb Bomb()
    {
        var root = Engine.Prefab(() =>
        {
            var go = Kit.Obj("GimmickBomb");
            go.layer = LayerGimmick;
            var col = go.AddComponent<SphereCollider>();
            col.isTrigger = true;
            col.radius = 0.5f;
            Kit.Animator(go, ItemController());
            var body = Model(Child("Body", go, Vector3.zero), Mat("Bomb", Color.black));
            var light = Model(Child("Light", go, new Vector3(0f, 0.5f, 0f)), Mat("BombLight", Color.red));
            var range = Child("Range", go, Vector3.zero);
            Model(range, Mat("BombRange", new Color(1f, 0f, 0f, 0.3f)));
            var exp = Child("Explosion", go, Vector3.zero);
            exp.tag = "Explosion";
            exp.layer = LayerExplosion;
            var ec = exp.AddComponent<SphereCollider>();
            ec.isTrigger = true;
            ec.radius = 0.5f;
            var eb = exp.AddComponent<Rigidbody>();
            eb.isKinematic = true;
            exp.SetActive(false);
            Kit.Add<GimmickBomb>(go, ("explosionObject", exp), ("rangeObject", range),
                ("bodyMesh", body), ("lightMesh", light));
            return go;
        });
        return root.GetComponent<GimmickBomb>();
    }

    /// <summary>The ball and laser items: a trigger box and a model.</summary>
    public static T Item<T>(string name, Color color) where T : GimmickBase
    {
        var root = Engine.Prefab(() =>
        {
            var go = Kit.Obj(name);
            go.layer = LayerGimmick;
            var col = go.AddComponent<BoxCollider>();
            col.isTrigger = true;
            col.size = new Vector3(0.6f, 1f, 0.6f);
            col.center = new Vector3(0f, 0.5f, 0f);
            Kit.Animator(go, ItemController());
            Model(Child("Model", go, Vector3.zero), Mat(name, color));
            Kit.Add<T>(go);
            return go;
        });
        return root.GetComponent<T>();
    }

    // ---- effects -------------------------------------------------------------------------

    /// <summary>One effect per EffectLabel: EffectModule and a one-shot ParticleSystem on the root.</summary>
    public static List<EffectData> Effects()
    {
        var list = new List<EffectData>();
        foreach (EffectLabel label in Enum.GetValues(typeof(EffectLabel)))
        {
            var root = Engine.Prefab(() =>
            {
                var go = Kit.Obj("Eff_" + label);
                var ps = go.AddComponent<ParticleSystem>();
                var main = ps.main;
                main.loop = false;
                main.duration = 1f;
                main.playOnAwake = false;   // EffectManager plays each effect itself
                Kit.Add<EffectModule>(go);
                return go;
            });
            list.Add(new EffectData((int)label, root.GetComponent<EffectModule>()));
        }
        return list;
    }

    // ---- telops and shadow (Resources) ---------------------------------------------------

    /// <summary>
    /// Registers the telops: TurnStart (the turn parade: TelopModule_Parade, one In state that
    /// plays once; no "State" so it ends by itself), GameOver and GameEnd (the window controller
    /// with "State": In, Idle until closed, Out).
    /// </summary>
    public static void RegisterTelops()
    {
        Resources.Register(TelopTurnStartPath, Engine.Prefab(() =>
        {
            var go = Kit.UI("Telop_TurnStart");
            Kit.Text("TurnLabel", go.transform, "TURN");
            var turn = Kit.Text("TurnText", go.transform, "1");
            var c = new RuntimeAnimatorController();
            c.AddState("In", 1.5f, false, Kit.State(QuavoNor.AnimationState.In));
            Kit.Animator(go, c);
            Kit.Add<TelopModule_Parade>(go, ("turnText", turn));
            return go;
        }));
        Resources.Register(TelopGameOverPath, Engine.Prefab(() =>
        {
            var go = Kit.UI("Telop_GameOver");
            Kit.Text("GameOverText", go.transform, "GAME OVER");
            Kit.Animator(go, Kit.WindowController(1f, 0.5f));
            return go;
        }));
        Resources.Register(TelopGameEndPath, Engine.Prefab(() =>
        {
            var go = Kit.UI("Telop_GameEnd");
            Kit.Text("GameEndText", go.transform, "GAME END");
            Kit.Animator(go, Kit.WindowController(1f, 0.5f));
            return go;
        }));
    }

    /// <summary>The blob shadow ShadowManager loads: a flat dark quad.</summary>
    public static void RegisterShadow()
    {
        Resources.Register(ShadowPath, Engine.Prefab(() =>
        {
            var go = Kit.Obj("GameModel_Shadow");
            Model(go, Mat("Shadow", new Color(0f, 0f, 0f, 0.5f)));
            go.transform.localScale = Vector3.one * 0.3f;
            return go;
        }));
    }

    // ---- reflection helpers for the game's private serialized classes --------------------

    /// <summary>A new instance of a private nested [Serializable] class, its fields set.</summary>
    public static object Nested(Type outer, string name, params (string field, object value)[] fields)
    {
        Type t = outer.GetNestedType(name, BindingFlags.Public | BindingFlags.NonPublic);
        object o = Activator.CreateInstance(t, true);
        foreach (var (f, v) in fields) Kit.Set(o, f, v);
        return o;
    }

    /// <summary>An array of the element type of items[0] (a private nested class).</summary>
    public static Array ArrayOf(params object[] items)
    {
        Array a = Array.CreateInstance(items[0].GetType(), items.Length);
        for (int i = 0; i < items.Length; i++) a.SetValue(items[i], i);
        return a;
    }

    /// <summary>A List of the element type of items[0] (a private nested class).</summary>
    public static IList ListOf(params object[] items)
    {
        var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(items[0].GetType()));
        foreach (var i in items) list.Add(i);
        return list;
    }
}
