// The start: the host's world with the plug-in loaded, the player turning to each resource with a
// tool in hand, then opening the X-ray window on both deposits.
using System;
using ResourceScanner;
using UnityEngine;

var world = new World();

void Look(string what, GameObject target, ItemDrop.ItemData tool, string toolName)
    => Console.WriteLine(what + " with " + toolName + ": " + world.Look(target, tool));

Look("tree", world.Tree, World.Axe, "an axe");
Look("log", world.Log, World.Axe, "an axe");
Look("stump", world.Stump, World.Axe, "an axe");
Look("rock", world.Rock, World.Pickaxe, "a pickaxe");
Look("nest", world.Nest, World.Club, "a club");
Look("copper deposit, top piece", world.CopperTop, World.Pickaxe, "a pickaxe");
Look("tin deposit, top area", world.TinTop, World.Pickaxe, "a pickaxe");
Look("rock", world.Rock, World.Axe, "an axe");

foreach (GameObject piece in new[] { world.CopperTop, world.TinTop })
{
    string deposit = piece.transform.parent.name;
    world.OpenXRay(piece);
    Console.WriteLine("X-ray on " + deposit + ": " + world.XRayWindow());
    world.LookAway();
    world.Run(Plugin.XRayCloseAfter.Value + 0.5f);
    Console.WriteLine("looked away from " + deposit + ": X-ray window " + world.XRayWindow());
}
