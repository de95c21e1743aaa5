/*
 * Groups phrases under named categories and picks the category that best matches a new phrase.
 * train files the phrase and any new keywords under the named category. categorize scores every
 * category against the input, by exact phrase or by keyword overlap, and reports the winner's
 * path. Scores live on the shared Category objects and are reset during each scoring pass.
 */
using System;
using System.Collections.Generic;

namespace Belsarel.Utilities
{
	public class Categorizer {
		Dictionary<string, Category> categories = new Dictionary<string, Category>();

		public void train(string phrase, string[] keywords, string category){
			trainPhrase(phrase, keywords, category);
		}

		private Category trainPhrase(string phrase, string[] keywords, string category){
			Category cat = null;

			// Categories are keyed by name and created on first use; repeated phrases and keywords
			// are skipped, so each is stored only once.
			if(!categories.TryGetValue(category, out cat)){
				cat = new Category(category);
				categories.Add(category, cat);
			}

			if(!cat.entries.Contains(phrase))
				 cat.entries.Add(phrase);


			foreach(string key in keywords){
				if(!cat.keywords.Contains(key))
					cat.keywords.Add(key);
			}

			return cat;
		}

		private Category categorize(string phrase, string[] keywords, out double score){
			score = 0;
			double bestScore = 0;
			Category r = null;

			if(categories.Count == 0){  //no training
				return null;
			}

			foreach(Category c in categories.Values){
				c.score = 0;

				// A phrase that was trained exactly ends the search at once with an infinite
				// score.
				if(c.entries.Contains(phrase)){
					r = c;
					score = double.PositiveInfinity;
					return r;
				}

				// Each keyword adds 1 if it is a known keyword and 0.5 if it equals a trained
				// phrase, so keywords {a,b} against keyword a and phrase b score 1.5. Ties keep
				// the earlier category, and null means nothing scored above zero.
				foreach(string key in keywords){
					if(c.keywords.Contains(key))
						c.score++;
					if(c.entries.Contains(key))
						c.score = c.score + 0.5; //part phrase matched
					if(c.score > bestScore){
						r = c;                  //transient return
						bestScore = c.score;	//track best score
						score = c.score;        //for input reference
					}
				}
			}
			return r;
		}

		public bool categorize(string phrase, string[] keywords, out string result, out double score){

			bool found = true;

			score = 0;

			result = null;

			Category c = this.categorize(phrase, keywords, out score);

			if(c != null){
				result = c.path;
			}else{
				found = false;
			}

			return found;
		}

		private Category categorize(string[] words){
			double bestScore = 0;
			Category best = null;

			foreach(Category c in categories.Values)
				c.score = 0;

			foreach(string w in words){
				foreach(KeyValuePair<string, Category> kvp in categories){
					Category c = kvp.Value;
					if(c.keywords.Contains(w))
						c.score++;

					if(c.score > bestScore){
						best = c;
						bestScore = c.score;
					}
				}
			}
			return best;
		}
	}
}
