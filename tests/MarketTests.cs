/*
 * Starts free play with seed 7 and drives the board by commands: pointing, buying, an unaffordable
 * click, selling, waiting, and turns moving the hot spot. Blocks are named column-row, as 3-1.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class MarketTests
{
    [Fact]
    public void PointingAtABuildingHighlightsItAndPreviewsTheTrade()
    {
        Play.FreePlay(7);
        Play.Do("run 40");
        main m = Play.Main;
        Block b = Play.Block("3-1");
        Material material = b.building.GetComponent<Renderer>().material;
        LineRenderer laser = GameObject.Find("cube(Clone)").GetComponent<LineRenderer>();
        // The building's centre in screen pixels, so move points at it as a mouse would.
        Vector3 p = Camera.main.WorldToScreenPoint(b.building.GetComponent<Renderer>().bounds.center);
        Assert.Equal(0f, m.buyBar.localScale.y);

        Assert.Contains("pointer: 3-1", Play.Do("move " + p.x + " " + p.y, "run 60", "look"));
        Assert.True(material.GetColor("_Color1") == G.NEUTRAL_LIGHT && material.GetColor("_Color2") == G.CASH);
        // While previewing, the buy bar goes down by price/150. Once the block is bought, the sell
        // bar goes up by the same amount.
        Assert.Equal(-b.price / 150f, m.buyBar.localScale.y, 4);
        Vector3 offset = laser.transform.position - b.transform.position;
        Assert.True(Mathf.Abs(offset.x) < 0.1f && Mathf.Abs(offset.z) < 0.1f);
        Assert.True(laser.enabled);
        Assert.Equal(b.building.GetComponent<Renderer>().bounds.max.y, laser.GetPosition(1).y, 3);

        Play.Do("click", "run 150");
        Assert.True(b.owned);
        Assert.True(material.GetColor("_Color1") == G.CASH && material.GetColor("_Color2") == G.CASH_LIGHT);
        Assert.Equal(b.price / 150f, m.sellBar.localScale.y, 4);
        Assert.Equal(0f, m.buyBar.localScale.y);
    }

    [Fact]
    public void BuyingSpendsThePriceAndAnUnaffordableClickChangesNothing()
    {
        Play.FreePlay(7);
        Play.Do("run 40");
        Buy("1-0");
        Play.Do("run 40");
        Buy("3-1");
        main m = Play.Main;
        Block dear = Play.Block("2-2");
        float cash = m.cash;
        int turns = m.turns;
        // The price must exceed the cash left after two buys, so the click can only fail.
        Assert.True(dear.price > cash);

        Assert.Contains("pointer: 2-2", Play.Do("click 2-2", "look"));
        string look = Play.Do("run 60", "look");
        Assert.Equal(cash, m.cash);
        Assert.False(dear.owned);
        Assert.Contains("turns: " + turns + " | turn: idle", look);
        Assert.DoesNotContain("$", Cell(look, "2-2"));
    }

    [Fact]
    public void SellingCashesTodaysPriceAndShowsTheProfit()
    {
        Play.FreePlay(7);
        Play.Do("run 40", "click 6-7", "run 60", "wait", "run 60");
        main m = Play.Main;
        Block b = Play.Block("6-7");
        Assert.True(b.owned);
        // After a wait the price has moved from the purchase price, so there is a change to
        // report.
        Assert.NotEqual(b.boughtFor, b.price);
        float cash = m.cash, price = b.price;
        int turns = m.turns, profit = Mathf.RoundToInt(price - b.boughtFor);

        // The profit line appears only on the fiftieth frame after the click, with + when it is
        // not negative.
        Assert.DoesNotContain("profit:", Play.Do("click 6-7", "run 49", "look"));
        string look = Play.Do("run 1", "look");
        Assert.Contains("profit: " + (profit >= 0 ? "+" : "") + profit + "\n", look);
        Assert.Contains("turn: running", look);
        Assert.Equal(cash + price, m.cash, 3);
        Assert.False(b.owned);
        Assert.Contains("turns: " + (turns + 1) + " | turn: idle", Play.Do("run 9", "look"));
    }

    [Fact]
    public void WaitPassesOneTurnAndIgnoresAPressWhileItRuns()
    {
        Play.FreePlay(7);
        Play.Do("run 40");
        main m = Play.Main;
        int turns = m.turns;
        Vector3 hot = m.hotSpot.transform.position;

        Assert.Contains("turn: running", Play.Do("wait", "run 30", "look"));
        // The second wait comes while the first turn still runs, so only one turn passes.
        Assert.Null(GameObject.Find("Wait"));
        Assert.Contains("turns: " + (turns + 1) + " | turn: idle", Play.Do("wait", "run 30", "look"));
        Assert.NotNull(GameObject.Find("Wait"));
        Vector3 moved = m.hotSpot.transform.position;
        // Each turn moves the hot spot by more than 0.9. Between turns it stays still.
        Assert.True(Vector3.Distance(hot, moved) > 0.9f);
        Play.Do("run 30");
        Assert.Equal(moved, m.hotSpot.transform.position);
    }

    [Fact]
    public void MarketTurnsMoveTheHotSpotRaisePricesBurstBubblesAndGrowTowers()
    {
        Play.FreePlay(7);
        Play.Do("run 40");
        main m = Play.Main;
        Block near = Play.Block("6-7"), far = Play.Block("0-0"), bubble = Play.Block("5-7"), house = Play.Block("6-8");
        float nearPrestige = near.prestige, nearPrice = near.price, farPrestige = far.prestige, farPrice = far.price;
        Assert.True(house.small && house.prestige < 3f);
        // Prestige just under 10 bursts on the next turn: prestige 1, price 3, and a dissolve
        // starts.
        bubble.prestige = 9.99f;

        Play.Do("wait", "run 30");
        Assert.Equal(1f, bubble.prestige);
        Assert.Equal(3f, bubble.price);
        Assert.True(bubble.dissolveCounter > 0);

        Play.Do("run 30");
        Assert.True(near.prestige > nearPrestige && near.price > nearPrice);
        Assert.True(far.prestige == farPrestige && far.price == farPrice);
        Assert.True(house.prestige > 3f && !house.small);

        float top = 0f;
        for (int i = 0; i < 8; i++)
        {
            Play.Do("wait", "run 60");
            Vector3 p = m.hotSpot.transform.position;
            // Over eight turns the hot spot stays within 0..15, passes 14 in x and turns back by
            // more than 1.
            Assert.InRange(p.x, 0f, 15f);
            Assert.InRange(p.z, 0f, 15f);
            top = Math.Max(top, p.x);
        }
        Assert.True(top > 14f && m.hotSpot.transform.position.x < top - 1f);
    }

    /// <summary>
    /// Checks a whole purchase: cash falls by the price, boughtFor records it, a coin appears, and
    /// the turn ends within 59 frames. No coin may be left over from an earlier buy.
    /// </summary>
    static void Buy(string name)
    {
        main m = Play.Main;
        Block b = Play.Block(name);
        float cash = m.cash, price = b.price;
        int turns = m.turns;
        Assert.Null(GameObject.Find("coin(Clone)"));

        string look = Play.Do("click " + name, "look");
        Assert.Contains("turn: running", look);
        Assert.EndsWith("$", Cell(look, name));
        Assert.Equal(cash - price, m.cash, 3);
        Assert.Equal(price, b.boughtFor);
        Assert.NotNull(GameObject.Find("coin(Clone)"));
        Assert.Contains("turns: " + (turns + 1) + " | turn: idle", Play.Do("run 59", "look"));
    }

    /// <summary>
    /// Takes field column + 1 of the row line, because field 0 is the row label. For example, "3-1"
    /// reads field 4 of line r1.
    /// </summary>
    static string Cell(string look, string name)
    {
        string[] cr = name.Split('-');
        string row = look.Split('\n').First(l => l.StartsWith("r" + cr[1] + " "));
        return row.Split(' ', StringSplitOptions.RemoveEmptyEntries)[int.Parse(cr[0]) + 1];
    }
}
