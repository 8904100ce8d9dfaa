/*
 * Plays the Digits counting scene and reads its private fields by name: the animals to count, the
 * number cards and the result card. A right card wins and leads to the Extend scene. A wrong card
 * switches to counting, where the player taps each animal. A win on a bought Hard level stays on
 * Hard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using pumpkin.display;
using pumpkin.text;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class DigitsTests
	{
		static T Field<T>(object o, string name) { return MiniGame.Field<T>(o, name); }

		static string Number(MovieClip card)
		{
			return card.getChildByName<TextField>("txt").text;
		}

		/// <summary>
		/// Picks the first card whose number equals the animal count when right is true, or differs
		/// from it when right is false. It then drags that card onto the result card.
		/// </summary>
		static void Answer(GameRun game, Digits digits, bool right)
		{
			int count = Field<int>(digits, "_curCountAnimals");
			MovieClip card = Field<List<MovieClip>>(digits, "_lstCard").First(c => (Convert.ToInt32(c.userData) == count) == right);
			game.Do("drag " + MiniGame.Centre(card) + " " + MiniGame.Centre(Field<MovieClip>(digits, "_resultCard")));
		}

		[Fact]
		public void TheRightCountWinsAndLeadsToTheStoreList()
		{
			using (var game = new GameRun(scene: "Digits"))
			{
				game.Do("wait 4");
				Digits digits = game.Component<Digits>("MainCamera");
				List<MovieClip> animals = Field<List<MovieClip>>(digits, "_animals");
				Assert.InRange(animals.Count, 1, 3);
				// Five number cards are dealt for one to three animals.
				Assert.Equal(5, Field<List<MovieClip>>(digits, "_lstCard").Count);

				Answer(game, digits, true);

				Assert.Equal(animals.Count.ToString(), Number(Field<MovieClip>(digits, "_resultCard")));
				Assert.All(animals, a => Assert.Equal("joy", a.currentLabel));
				game.Do("wait 2");
				Assert.True(MiniGame.Tried("digits"));
				game.Do("wait 4");
				Assert.Equal("Extend", Application.loadedLevelName);
			}
		}

		[Fact]
		public void AWrongCountLeadsToCountingAndCountingEveryAnimalWins()
		{
			using (var game = new GameRun(scene: "Digits"))
			{
				game.Do("wait 4");
				Digits digits = game.Component<Digits>("MainCamera");
				List<MovieClip> animals = Field<List<MovieClip>>(digits, "_animals");
				MovieClip result = Field<MovieClip>(digits, "_resultCard");

				Answer(game, digits, false);
				game.Do("wait 1");
				Assert.False(Field<bool>(digits, "_isFirstPhase"));
				Assert.Empty(Field<List<MovieClip>>(digits, "_lstCard"));

				// The count hint runs first.
				game.Do("wait 6");
				// Each tap on a new animal raises the result by one; with three animals it reads
				// 1, 2 and then 3.
				for (int i = 0; i < animals.Count; i++)
				{
					game.Do("tap " + MiniGame.Centre(animals[i]), "wait 1");
					Assert.Equal((i + 1).ToString(), Number(result));
					if (i == 0 && animals.Count > 1)
					{
						// Tapping the first animal again leaves _currentCounting at 1, so an
						// animal is counted only once.
						game.Do("tap " + MiniGame.Centre(animals[0]), "wait 1");
						Assert.Equal(1, Field<int>(digits, "_currentCounting"));
					}
				}
				game.Do("wait 1");
				Assert.True(MiniGame.Tried("digits"));
			}
		}

		[Fact]
		public void ABoughtWinOnHardStaysOnHard()
		{
			using (var game = MiniGame.Bought("Digits", "Hard", "lvlHard", 4))
			{
				game.Do("wait 4");
				Digits digits = game.Component<Digits>("MainCamera");
				Answer(game, digits, true);
				game.Do("wait 8");

				Assert.Equal("Hard", Field<object>(digits, "_levelType").ToString());
				// Unlike the unbought wins above, this win does not mark digits as tried.
				Assert.False(MiniGame.Tried("digits"));
			}
		}
	}
}
