// The start: the host's world with the plug-in loaded, the player turning to each resource with a
// tool in hand, then opening the X-ray window on both deposits.
using System;
using ResourceScanner;
using UnityEngine;

var world = new World();

void Look(string what, GameObject target, ItemDrop.ItemData tool, string toolName)
{
    world.Player.m_rightItem = tool;
    world.Aim(target);
    world.Run(2f);
    Console.WriteLine(what + " with " + toolName + ": " + world.HealthBox());
}

MineRock5 copper = world.Copper.GetComponent<MineRock5>();
GameObject copperHit = copper.m_hitAreas[0].m_collider.gameObject;
GameObject tinHit = world.Tin.GetComponent<MineRock>().m_hitAreas[0].gameObject;

Look("tree", world.Tree, World.Axe, "an axe");
Look("log", world.Log, World.Axe, "an axe");
Look("stump", world.Stump, World.Axe, "an axe");
Look("rock", world.Rock, World.Pickaxe, "a pickaxe");
Look("nest", world.Nest, World.Club, "a club");
Look("copper deposit, top piece", copperHit, World.Pickaxe, "a pickaxe");
Look("tin deposit, top area", tinHit, World.Pickaxe, "a pickaxe");
Look("rock", world.Rock, World.Axe, "an axe");

foreach (GameObject piece in new[] { copperHit, tinHit })
{
    string deposit = piece.transform.parent.name;
    world.Player.m_rightItem = World.Pickaxe;
    world.Aim(piece);
    world.Run(0.5f);
    world.Run(0.1f, Plugin.XRayKey.Value);
    Console.WriteLine("X-ray on " + deposit + ": " + world.XRayWindow());
    world.Aim(world.Player.transform.position + new Vector3(0f, 50f, 1f));
    world.Run(Plugin.XRayCloseAfter.Value + 0.5f);
    Console.WriteLine("looked away from " + deposit + ": X-ray window " + world.XRayWindow());
}
