/*
 * Computes the game's numeric curves from tuning values in App.num and a few Server bind entries:
 * tap and character damage, purchase costs, enemy HP and gold, boss multipliers and special-attack
 * damage. Every method reads App.num by key, so that table must be filled first. GetEnemyGold
 * calls GetEnemyHP, and both pass floors that are multiples of their divisor to GetBossHP or
 * GetBossGold.
 */
using UnityEngine;
using System;

namespace VelriNex {
	public static class Calc {

		public static float[] costInitMainChara;

		/// <summary>
		/// Returns Math.Pow's double. Callers pass long levels and ids, which convert to float on
		/// the way in.
		/// </summary>
		public static double Pow(float a, float b){
			return Math.Pow (a, b);
		}

		public static double GetTapDamage(long level){
			// Computes scale × level × growth^level + base. With scale 1, growth 1.1, base 0 and
			// level 2, the result is 2 × 1.21 = 2.42.
			return (App.num["tap_damage_scale"] * level * Calc.Pow(App.num["tap_damage_growth"],level) + App.num["tap_damage_base"]);
		}

		/// <summary>
		/// Multiplies three growth terms, then applies scale and adds base. In gC the exponent is
		/// always id, but the amount subtracted uses id only up to chara_damage_border_id and the
		/// border value above it.
		/// </summary>
		public static double GetCharaDamage(long id,long level,double init){

			double gA = init * Pow(App.num["chara_damage_growthA"],level-1);
			double gB = Pow (App.num["chara_damage_growthB"],level) - 1;
			double gC = 0;
			if (id <= App.num ["chara_damage_border_id"]) {
				gC = Pow (App.num ["chara_damage_growthC_1"], level - 1) * Pow (App.num ["chara_damage_growthC_2"] - App.num ["chara_damage_growthC_3"] * id, id);
			} else if (id > App.num ["chara_damage_border_id"]) {
				gC = Pow(App.num ["chara_damage_growthC_1"],level-1) * Pow (App.num["chara_damage_growthC_2"] - App.num ["chara_damage_growthC_3"] * App.num ["chara_damage_border_id"],id);
			}
			return (gA * gB * gC * App.num["chara_damage_scale"] + App.num["chara_damage_base"]);
		}

		/// <summary>
		/// Counts up to main_cost_max come straight from main_cost_n1, main_cost_n2 and so on.
		/// Beyond that, the last table entry grows by main_cost_growth per extra count: with max 10
		/// and num 12, the cost uses main_cost_n10 × growth².
		/// </summary>
		public static double CostMainChara(long num){
			//--横ばいで安定させて途中から成長を始める
			if(num <= App.num["main_cost_max"]){
				return App.num ["main_cost_n" + num];
			}
			return (App.num["main_cost_n" + App.num["main_cost_max"]] * Pow (App.num["main_cost_growth"],num - (int)App.num["main_cost_max"])  * App.num["main_cost_scale"] + App.num["main_cost_base"]);
		}

		public static double CostChara(double init,long num,int charaID = 0){
			// Id 0 uses CostMainChara's table. Other ids grow from init by
			// chara_cost_growth^(num−1).
			if (charaID == 0) {
				return CostMainChara (num);
			}
			return (init * Pow (App.num["chara_cost_growth"],num-1) * App.num["chara_cost_scale"] + App.num["chara_cost_base"]);
		}

		public static double GetEnemyHP(long floor){
			// The server values for the special boss floor and its extra level fall back to 50 and
			// 15 when missing or non-numeric.
			int spFloor = 50;
			if (!int.TryParse (Server.GetBind ("special_boss_floor"),out spFloor)) spFloor = 50;
			int spLv = 15;
			if (!int.TryParse (Server.GetBind("special_boss_level"),out spLv)) spLv = 15;

			double v = 0;
			long f = floor;
			// Integer division groups floors into steps: with interval 5, floors 10 to 14 all fall
			// in step 3.
			f /= (int)App.num ["enemy_hp_interval"];
			f++;

			if (floor >= spFloor) {
				// From spFloor on, the step jumps by spLv, which raises HP sharply.
				f += spLv;
			}

			// f2 is the step at the border floor. Past the border, growthB applies up to f2 and
			// growthC for the remaining steps.
			long f2 = (long)App.num ["enemy_hp_border_floor"];
			f2 /= (int)App.num ["enemy_hp_interval"];
			f2++;

			if (floor <= App.num["enemy_hp_border_floor"]) {
				v = App.num ["enemy_hp_scale"] * Pow (App.num ["enemy_hp_growthA"], f) + App.num["enemy_hp_base"];
			} else {
				v = (App.num["enemy_hp_interval"]) * Pow (App.num ["enemy_hp_growthB"], f2) * Pow (App.num ["enemy_hp_growthC"], f-f2);
			}

			// Adds a random share between enemy_hp_r_a and enemy_hp_r_b, so repeated calls for one
			// floor return different values.
			v += v * UnityEngine.Random.Range (App.num ["enemy_hp_r_a"], App.num ["enemy_hp_r_b"]);

			if (floor % (int)App.num ["enemy_hp_base_div"] == 0) {
				v = GetBossHP (floor, v);
			}
			return v;
		}

		public static double GetEnemyGold(long floor){
			// Gold is a fresh HP roll times (base + scale × step). The step stops growing at the
			// border floor's step.
			double v = 0;
			long f = floor;
			f /= (int)App.num ["enemy_gold_interval"];
			f++;

			long f2 = (long)App.num ["enemy_gold_border_floor"];
			f2 /= (int)App.num ["enemy_gold_interval"];
			f2++;

			if (floor <= App.num["enemy_gold_border_floor"]) {
				v = GetEnemyHP (floor) * (App.num ["enemy_gold_base"] + App.num["enemy_gold_scale"] * f);
			} else {
				v = GetEnemyHP (floor) * (App.num ["enemy_gold_base"] + App.num["enemy_gold_scale"] * (f2));
			}




			if (floor % (int)App.num ["enemy_gold_base_div"] == 0) {
				v = GetBossGold (floor,v);
			}
			return v;
		}


		public static double GetBossHP(long floor,double hp){   //ボスHP
			
			// Tries patterns 1 to enemy_hp_pat_max in order and applies the first whose residue
			// equals floor mod enemy_hp_pat_div. For example, div 10, res_1 0 and mul_1 5 make
			// floor 20 five times hp. With no match, hp is returned unchanged.
			int m = (int)App.num ["enemy_hp_pat_max"];
			int d = (int)App.num ["enemy_hp_pat_div"];
			for (int i = 1; i <= m; i++) {

				if (floor % d == (int)App.num ["enemy_hp_res_" + i]) {
					return (hp * App.num ["enemy_hp_mul_" + i]);
				}
				
			}
			return hp;



		}

		public static double GetBossGold(long floor,double gold){

			// Uses the same first-match residue rule as GetBossHP, over the gold keys.
			int m = (int)App.num ["enemy_gold_pat_max"];
			int d = (int)App.num ["enemy_gold_pat_div"];
			for (int i = 1; i <= m; i++) {

				if (floor % d == (int)App.num ["enemy_gold_res_" + i]) {
					return (gold * App.num ["enemy_gold_mul_" + i]);
				}
			}
			return gold;
		}

		//特殊攻撃
		public static double DamageSPAttackToEnemy(){
			// spAttackID picks the three coefficients: a share of the enemy's max HP, a share of
			// prodSpeed, and a flat base.
			return App.EnemyMAXHP * App.num["sp_attack_e_scale_"+App.spAttackID] + App.prodSpeed * App.num["sp_attack_p_scale_"+App.spAttackID] + App.num["sp_attack_base_"+App.spAttackID];
		}

	}
}
