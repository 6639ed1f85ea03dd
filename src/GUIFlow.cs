/*
 * Spawns a stream of coin, cash, fuel or energy icons under flowParent over a given time. The
 * icons either flow between two transforms or are emitted from one point, and coin, cash and
 * energy icons each play a sound. Flow and Emit both restart the single spawning coroutine DoFlow,
 * which copies their settings into each new GUIFlowItem; the icons' own movement is not driven
 * here.
 */
using UnityEngine;
using System.Collections;

public class GUIFlow : MonoBehaviour{

    [Header("Flow setup")]
    public Transform flowParent;

    [Header("Objects")]
    public GameObject coin;
    public GameObject cash;
    public GameObject fuel;
    public GameObject energy;
    public GameObject valueParticle;

    public enum FlowType{ Linear, Curve };
    public enum EmitType{ DownIn, DownOut, UpIn, UpOut };

    public void Flow(GUIValueContainer.ValueItem item, RectTransform fromTransform, RectTransform toTransform, float scale, int quantity, FlowType type, float time, GUIAnimator animator){

        // An earlier flow stops: DoFlow is this component's only coroutine.
        StopAllCoroutines();
        // Flow passes the transforms' world x and y, leaves pointPos at zero and always uses
        // DownIn, so every flowed icon is marked to emit a particle.
        StartCoroutine(DoFlow(item,
                              Vector2.zero,
                              new Vector2(fromTransform.position.x, fromTransform.position.y),
                              new Vector2(toTransform.position.x, toTransform.position.y),
                              scale,
                              quantity,
                              true,
                              EmitType.DownIn,
                              type,
                              time, animator));

    }

    public void Emit(GUIValueContainer.ValueItem item, RectTransform point, float scale, int quantity, EmitType type, float time, GUIAnimator animator){

        StopAllCoroutines();
        // Emit uses only the point, converted to Vector2 by dropping z, and always takes the
        // curved path.
        StartCoroutine(DoFlow(item,
                              point.position,
                              Vector2.zero,
                              Vector2.zero,
                              scale,
                              quantity, 
                              false, 
                              type,
                              FlowType.Curve,
                              time, animator));
    }

    private IEnumerator DoFlow(GUIValueContainer.ValueItem item, Vector2 pointPos, Vector2 fromPos, Vector2 toPos, float itemScale, int quantity, bool isFlow, EmitType emitType, FlowType flowType, float time, GUIAnimator animator){

        float elapsedTime = 0.0f;
        // Spawn interval: time divided by the icon count, with |quantity| clamped to 1..15, then
        // kept between four physics steps and one second. Example: time 1 and quantity 40 give
        // 1/15, about 0.067, raised to 0.08 if fixedDeltaTime is 0.02; time 0.5 and quantity 0
        // give 0.5, for one icon.
        float step = Mathf.Clamp(time / Mathf.CeilToInt(Mathf.Clamp(Mathf.Abs(quantity), 1.0f, 15.0f)), Time.fixedDeltaTime * 4.0f, 1.0f);

        GameObject flowItem = null;

        switch (item){
            case GUIValueContainer.ValueItem.Coin:
                flowItem = coin;
                break;
            case GUIValueContainer.ValueItem.Cash:
                flowItem = cash;
                break;
            case GUIValueContainer.ValueItem.Fuel:
                flowItem = fuel;
                break;
            case GUIValueContainer.ValueItem.Energy:
                flowItem = energy;
                break;
        }

        // Fuel with no prefab assigned, or any other item value, ends here before spawning.
        if (!flowItem){
            GameManager.Instance.Log("Attempting to flow a null item.");
            yield break;
        }

        // One icon spawns per step until the accumulated steps reach time. The first spawns at
        // once, so a positive time always gives at least one icon.
        while(elapsedTime < time){

            GameObject newItem = Instantiate(flowItem, Vector3.zero, Quaternion.identity, flowParent);
            // Making each icon the last sibling draws it on top of earlier icons under flowParent.
            newItem.transform.SetAsLastSibling();
            newItem.transform.localScale = Vector3.one * 100.0f;
            newItem.name = "FLOW_" + item.ToString();

            GUIFlowItem flow = newItem.GetComponent<GUIFlowItem>();
            // Each icon's own duration is fixed at 0.4 seconds, whatever the overall time.
            flow.time = 0.4f;
            flow.fromPos = fromPos;
            flow.toPos = toPos;
            flow.pointPos = pointPos;
            flow.isFlow = isFlow;
            flow.flowType = flowType;
            flow.emitType = emitType;
            flow.itemScale = itemScale;
            flow.animator = animator;
            flow.itemType = item;

            // Only the In emit types set emitParticle; for the others it keeps the prefab's value.
            if (emitType == EmitType.DownIn || emitType == EmitType.UpIn){
                flow.emitParticle = true;
            }

            // Fuel plays no sound. Energy plays one event for a positive quantity and another for
            // zero or negative quantities.
            switch(item){
                case GUIValueContainer.ValueItem.Coin: 
                    AkSoundEngine.PostEvent("coin_play", GameManager.Instance.gameObject);
                    break;
                case GUIValueContainer.ValueItem.Cash:
                    AkSoundEngine.PostEvent("cash_play", GameManager.Instance.gameObject);
                    break;
                case GUIValueContainer.ValueItem.Energy:
                    if (quantity > 0){
                        AkSoundEngine.PostEvent("pop_play", GameManager.Instance.gameObject);
                    } else {
                        AkSoundEngine.PostEvent("energy_play", GameManager.Instance.gameObject);
                    }
                    
                    break;
                default:
                    break;
            }

            elapsedTime += step;

            // The wait uses real time, so spawning continues while Time.timeScale is zero.
            yield return new WaitForSecondsRealtime(step);
        }

    }
}
