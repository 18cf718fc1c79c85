// The host's part of a scene: builds the objects Unity would load from the Main scene (or from Map),
// names each after the field that holds it, and wires the managers' serialized fields.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the scene in code: each serialized field that is still empty gets an object named after
/// the field, and the order of creation follows the tables below.
/// </summary>
public static class SceneBuilder
{
    public static readonly Vector3 title_pos = new Vector3(0f, 0f, -10f);
    /// <summary>
    /// The select canvas stands 1280 units above the title; z -10 keeps the cameras in front of
    /// both canvases.
    /// </summary>
    public static readonly Vector3 select_pos = new Vector3(0f, 1280f, -10f);

    // "Type.field" -> the field of the same owner whose object is the parent.
    static readonly Dictionary<string, string> parents = new Dictionary<string, string>
    {
        ["TitleManager.btn_sound"] = "title_buttons", ["TitleManager.btn_shop"] = "title_buttons",
        ["TitleManager.btn_achievement"] = "title_buttons", ["TitleManager.btn_leaderboard"] = "title_buttons",
        ["TitleManager.btn_no_ads"] = "title_buttons",
        ["TitleManager.txt_quit"] = "quit_obj", ["TitleManager.btn_quit"] = "quit_obj", ["TitleManager.btn_close"] = "quit_obj",
        ["TitleManager.btn_credit_close"] = "credit_obj",
        ["StageManager.txt_intros"] = "intro_obj",
        ["GameManager.rt_block"] = "_transform", ["GameManager.txt_failed"] = "failed_obj",
        ["GameManager.txt_magic_touch"] = "btn_magic_touch", ["GameManager.magic_touch_grow"] = "btn_magic_touch",
        ["StageItem.txt_stage_num"] = "button", ["StageItem.img_clear"] = "button", ["StageItem.dimmed"] = "button",
        ["StageItem.preview_transform"] = "button", ["StageItem.preview_array"] = "preview_transform",
        // The purchase cover also shows over the title, where no-ads is bought.
        ["ShopManager.dimmed"] = "..",
    };

    // Array fields made of the objects of other fields.
    static readonly Dictionary<string, string[]> references = new Dictionary<string, string[]>
    {
        ["TitleManager.fade_imgs"] = new[] { "img_title", "btn_start", "btn_credit", "btn_sound", "btn_shop", "btn_achievement", "btn_leaderboard", "btn_no_ads" },
        ["GameManager.fade_clear_objs"] = new[] { "txt_move_count", "btn_magic_touch", "btn_replay.button" },
        ["ButtonItem.images"] = new[] { "button" },
    };

    /// <summary>
    /// Lengths for array fields that have no references entry, keyed by the field name alone for
    /// every owner type; an array field missing here throws KeyNotFoundException when it is filled.
    /// preview_array holds 25 cells, read by Program.Preview as five rows of five.
    /// </summary>
    static readonly Dictionary<string, int> sizes = new Dictionary<string, int>
    {
        ["txt_intros"] = 7, ["txt_endings"] = 2, ["img_sounds"] = 2, ["preview_array"] = 25, ["_arrow_sprites"] = 6,
    };

    // What a GameObject field's object carries.
    static readonly Dictionary<string, Type[]> carries = new Dictionary<string, Type[]>
    {
        ["credit_obj"] = new[] { typeof(Image) }, ["quit_obj"] = new[] { typeof(Image) }, ["failed_obj"] = new[] { typeof(Image) },
        ["dimmed"] = new[] { typeof(Image) }, ["block_obj"] = new[] { typeof(Block), typeof(BoxCollider2D) },
        ["stage_obj"] = new[] { typeof(StageItem) }, ["editor_obj"] = new[] { typeof(MapEditor) },
    };

    /// <summary>
    /// These fields get their objects under the inactive prefab root, so the copies made from them
    /// are never active themselves.
    /// </summary>
    static readonly string[] prefabs = { "block_obj", "stage_obj", "page_obj", "editor_obj" };

    static GameObject prefab_root;

    /// <summary>Builds the scene named scene_name ("Main" or "Map") and wakes it, as a scene load does.</summary>
    public static MainManager Build(string scene_name)
    {
        // The scene name is set before anything is built.
        EngineHost.SceneName = scene_name;
        // Both roots stay inactive while fields are wired; the scene wakes all at once when it is
        // activated at the end of Build.
        prefab_root = new GameObject("prefabs");
        prefab_root.SetActive(false);
        var scene = new GameObject("scene");
        scene.SetActive(false);

        var main = new GameObject("main_manager").AddComponent<MainManager>();
        main.transform.SetParent(scene.transform, false);
        main.title_pos = title_pos;
        main.select_pos = select_pos;
        main._camera = Add<Camera>("_camera", scene);
        // The tag lets Camera.main, which Program.Look uses, find this camera.
        main._camera.gameObject.tag = "MainCamera";
        main._camera.transform.position = title_pos;
        main.guide_camera = Add<Camera>("guide_camera", scene);
        main.guide_camera.transform.position = title_pos;

        var title_canvas = new GameObject("title_canvas");
        title_canvas.transform.SetParent(scene.transform, false);
        var select_canvas = new GameObject("select_canvas");
        select_canvas.transform.SetParent(scene.transform, false);
        select_canvas.transform.position = select_pos;
        // Popups are drawn over whatever the camera shows.
        var overlay = new GameObject("overlay");
        // The overlay is a child of the camera, so popups move with it between title_pos and
        // select_pos.
        overlay.transform.SetParent(main._camera.transform, false);

        main.title_manager = Add<TitleManager>("title_manager", title_canvas);
        main.game_manager = Add<GameManager>("game_manager", title_canvas);
        // The game manager starts active only in the Map scene; pause and shop start hidden.
        main.game_manager.gameObject.SetActive(scene_name == "Map");
        main.stage_manager = Add<StageManager>("stage_manager", select_canvas);
        main.pause_manager = Add<PauseManager>("pause_manager", overlay);
        main.pause_manager.gameObject.SetActive(false);
        main.shop_manager = Add<ShopManager>("shop_manager", overlay);
        main.shop_manager.gameObject.SetActive(false);

        // These fields may be private, so they are read through reflection after Add has filled
        // them.
        var title_buttons = (GameObject)Field(main.title_manager, "title_buttons").GetValue(main.title_manager);
        title_buttons.transform.localPosition = new Vector2(0f, -564f);
        ((RectTransform)Field(main.game_manager, "rt_block").GetValue(main.game_manager)).localPosition = new Vector2(-360f, -640f);
        Field(main.title_manager, "img_help").GetValue(main.title_manager).As<Component>().gameObject.SetActive(false);
        Field(main.title_manager, "img_title").GetValue(main.title_manager).As<Component>().gameObject.AddComponent<Rotate>();
        // Only magic touch switches GameManager's dimmed cover on.
        Field(main.game_manager, "dimmed").GetValue(main.game_manager).As<Image>().enabled = false;

        var reporter = new GameObject("reporter");
        reporter.transform.SetParent(scene.transform, false);
        reporter.AddComponent<Reporter>();
        reporter.AddComponent<ReporterGUI>();

        // Activating the root wakes every script under it, with every field already set.
        scene.SetActive(true);
        return main;
    }

    /// <summary>
    /// A plain cast; a value of another type throws InvalidCastException.
    /// </summary>
    static T As<T>(this object o) => (T)o;

    /// <summary>
    /// The new object sits under parent, and the component's empty fields are filled before it is
    /// returned.
    /// </summary>
    static T Add<T>(string name, GameObject parent) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        var c = go.AddComponent<T>();
        Fill(c);
        return c;
    }

    /// <summary>
    /// Finds public and non-public instance fields and gives null when there is none of that name.
    /// </summary>
    static FieldInfo Field(object owner, string name) =>
        owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

    /// <summary>Makes an object for every empty serialized field of a game script, parents first.</summary>
    static void Fill(Component owner)
    {
        // Only fields declared by the owner's own type are taken: public or [SerializeField],
        // still null, and holding a Unity object or an array of them. Fields whose type name ends
        // in Manager are left for Build to wire.
        var fields = owner.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
            .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && f.GetValue(owner) == null)
            .Where(f => typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType))
            .Where(f => !f.FieldType.Name.EndsWith("Manager"))
            .ToList();
        string type = owner.GetType().Name;
        // Each pass fills the fields that wait on no pending field. For StageItem, button comes
        // first, then the four fields placed under it, then preview_array under preview_transform.
        while (fields.Count > 0)
        {
            // A reference path such as "btn_replay.button" waits only on its first segment,
            // btn_replay.
            var ready = fields.Where(f => !(parents.TryGetValue(type + "." + f.Name, out var p) && fields.Any(g => g.Name == p))
                && !(references.TryGetValue(type + "." + f.Name, out var r) && fields.Any(g => r.Any(n => n.Split('.')[0] == g.Name)))).ToList();
            foreach (var f in ready)
            {
                string key = type + "." + f.Name;
                // The order of choice is prefab root, then the owner itself when no parent is
                // listed, then the owner's own parent for "..", as with ShopManager.dimmed going
                // under the overlay, and otherwise the object of the named field.
                Transform parent = prefabs.Contains(f.Name) ? prefab_root.transform
                    : !parents.TryGetValue(key, out var p) ? owner.transform
                    : p == ".." ? owner.transform.parent : ObjectOf(Field(owner, p).GetValue(owner)).transform;
                if (references.TryGetValue(key, out var refs))
                {
                    var element = f.FieldType.GetElementType();
                    var array = Array.CreateInstance(element, refs.Length);
                    for (int i = 0; i < refs.Length; i++)
                    {
                        // Follows the path field by field from the owner: "btn_replay.button"
                        // reads owner.btn_replay, then that object's button field, then takes its
                        // GameObject.
                        var go = ObjectOf(refs[i].Split('.').Aggregate((object)owner, (o, n) => Field(o, n).GetValue(o)));
                        // GameObject arrays take the object itself; other arrays take its
                        // component of the element type.
                        array.SetValue(element == typeof(GameObject) ? go : (object)go.GetComponent(element), i);
                    }
                    f.SetValue(owner, array);
                }
                else if (f.FieldType.IsArray)
                {
                    var element = f.FieldType.GetElementType();
                    var array = Array.CreateInstance(element, sizes[f.Name]);
                    // Sprites get indexed names, for example img_sounds_0 and img_sounds_1; other
                    // elements all share the field's name.
                    for (int i = 0; i < array.Length; i++) array.SetValue(Make(element == typeof(Sprite) ? f.Name + "_" + i : f.Name, element, parent), i);
                    f.SetValue(owner, array);
                }
                else f.SetValue(owner, Make(f.Name, f.FieldType, parent));
                // An item's own button goes by the item's name.
                if (f.Name == "button") ((Component)f.GetValue(owner)).name = owner.name;
                // ready is a separate list, so removing from fields inside this loop is allowed.
                fields.Remove(f);
            }
        }
    }

    /// <summary>
    /// A GameObject stays as it is and a component gives its object; any other value throws on the
    /// cast.
    /// </summary>
    static GameObject ObjectOf(object value) => value as GameObject ?? ((Component)value).gameObject;

    /// <summary>
    /// A Sprite is made as a bare asset with no GameObject; everything else gets a new object under
    /// parent.
    /// </summary>
    static object Make(string name, Type type, Transform parent)
    {
        if (type == typeof(Sprite)) return new Sprite { name = name };
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        if (carries.TryGetValue(name, out var extra))
            foreach (var t in extra)
                switch (go.AddComponent(t))
                {
                    // Block objects get a 130 by 130 collider; carried scripts have their own
                    // fields filled at once.
                    case BoxCollider2D box: box.size = new Vector2(130f, 130f); break;
                    case MonoBehaviour m: Fill(m); break;
                }
        if (type == typeof(GameObject)) return go;
        // Program.Look lists a button or input field only when it has a shown Image.
        if (type == typeof(Button) || type == typeof(InputField)) go.AddComponent<Image>();
        var c = go.GetComponent(type) ?? go.AddComponent(type);
        // Only the game's own scripts are filled; a carried script filled above is filled again,
        // but its fields are no longer null, so nothing new is made.
        if (c is MonoBehaviour mb && type.Assembly == typeof(MainManager).Assembly) Fill(mb);
        return c;
    }
}
