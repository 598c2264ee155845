/*
 * Registers a new point-click services instance, spawns the point-click system and, when that
 * returns an input, passes it the services' intents.
 */
using Project.Source.Core;
using Project.Source.PointClick;
using UnityEngine;

[StoneBridge]
public sealed class PointClickBridge : IStoneBridge
{
    public void Install()
    {
        var services = new PointClickServices();
        PointClickServices.Register(services);

        var pointClick = Game.Spawn<PointClickInput>("PointClickSystem");
        if (pointClick != null)
            pointClick.Configure(services.Intents);
    }
}
