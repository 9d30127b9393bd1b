/*
 * Turns a player's utterance, given as a list of vocabulary word codes, into the frog's narrated
 * reply, and advances a small puzzle whose progress is kept in static flags. respondTo refreshes
 * room and player from txt and refuses to talk in some states. It then builds a Transmission,
 * which reorders the codes, parses them into Noun, Adjective, Verb and Misc objects, and matches
 * their kinds against an ordered list of Templates. The matched Responder builds the text, often
 * by rephrasing into new codes and feeding them back through respondTo via wrapResponse, so one
 * utterance can pass through several responders. Responders also set flags and current_action, and
 * input with no template or a null answer becomes a confused echo; toEnglish, fromEnglish and say
 * convert between codes and text, and testAll dumps replies for every short sequence.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using meteorTools;

namespace TXTWorld
{
	/// <summary>
	/// Apart from destination and responses, every member is static or a nested type, so all
	/// transmissions and responders share one frog and one puzzle state.
	/// </summary>
	public class FrogBrain
    {
        /// <summary>
        /// Pairs a sequence of word-kind slots (NOUN, ADJECTIVE, VERB, MISC, T_NOT, T_INQUIRY) with
        /// the Responder that answers an utterance of exactly that shape.
        /// </summary>
        public class Template
        {
            /// <summary>
            /// Slot kinds in spoken order; NOUN has the same value as NONE.
            /// </summary>
            public List<int> items = new List<int> ();
            public Responder responder;

            /// <summary>
            /// Sorts the arguments by runtime type: each boxed int becomes a slot and anything else
            /// is cast to Responder, so a later delegate replaces an earlier one and any other
            /// object throws InvalidCastException.
            /// </summary>
            public Template(params object[]args)
            {
                foreach (object o in args)
                {
                    if (o is int)
                        items.Add ((int) o);
                    else
                        responder = (Responder) o;
                }
            }

            /// <summary>
            /// Built lazily by pickTemplate on first use and shared by every transmission.
            /// </summary>
            private static List<Template> templates;

            /// <summary>
            /// The patterns are all distinct, so in the strict pass at most one template fits a
            /// given word sequence and list order does not change which one. Several shapes share a
            /// responder: NOUN ADJECTIVE with and without a trailing INQUIRY both go to
            /// respondNounAdjective, and NOT NOUN with and without INQUIRY both go to
            /// respondNotNoun.
            /// </summary>
            public static void fillTemplates()
            {
                templates = new List<Template>();
                templates.Add(new Template(NOUN, (Responder) respondNoun));
                templates.Add(new Template(ADJECTIVE, (Responder) respondAdjective));
                templates.Add(new Template(VERB, (Responder) respondVerb));

                templates.Add(new Template(VERB, NOUN, (Responder) respondVerbNoun));
                templates.Add(new Template(VERB, VERB, (Responder) respondVerbVerb));
                // T_NOT and T_INQUIRY slots match by word value rather than by class, because NOT
                // and INQUIRY both parse to Misc.
                templates.Add(new Template(T_NOT, VERB, NOUN, (Responder) respondNotVerbNoun));

                templates.Add(new Template(NOUN, ADJECTIVE, (Responder) respondNounAdjective));
                templates.Add(new Template(NOUN, T_NOT, ADJECTIVE, (Responder) respondNounNotAdjective));
                templates.Add(new Template(NOUN, VERB, (Responder) respondNounVerb));
                templates.Add(new Template(NOUN, NOUN, (Responder) respondNounNoun));
                templates.Add(new Template(NOUN, T_NOT, NOUN, (Responder) respondNounNotNoun));

                // Question forms; dumbRewrite has already moved any INQUIRY to the end, so these
                // only need it in the last slot.
                templates.Add(new Template(NOUN, T_INQUIRY, (Responder) respondNounInquiry));
                templates.Add(new Template(ADJECTIVE, T_INQUIRY, (Responder) respondAdjectiveInquiry));
                templates.Add(new Template(T_NOT, ADJECTIVE, T_INQUIRY, (Responder) respondNotAdjectiveInquiry));
                templates.Add(new Template(NOUN, ADJECTIVE, T_INQUIRY, (Responder) respondNounAdjective));
                templates.Add(new Template(NOUN, NOUN, T_INQUIRY, (Responder) respondNounNoun));
                templates.Add(new Template(T_NOT, VERB, T_INQUIRY, (Responder) respondNotVerbInquiry));
                templates.Add(new Template(VERB, NOUN, T_INQUIRY, (Responder) respondVerbNounInquiry));

                templates.Add(new Template(T_NOT, NOUN, (Responder) respondNotNoun));
                templates.Add(new Template(T_NOT, NOUN, T_INQUIRY, (Responder) respondNotNoun));

                // Three-word statements; dumbRewrite turns several other orders, such as noun noun
                // verb, into these shapes first.
                templates.Add(new Template(NOUN, VERB, NOUN, (Responder) respondNounVerbNoun));
                templates.Add(new Template(VERB, NOUN, NOUN, (Responder) respondVerbNounNoun));
                templates.Add(new Template(VERB, VERB, NOUN, (Responder) respondVerbVerbNoun));
                templates.Add(new Template(VERB, VERB, ADJECTIVE, (Responder) respondVerbVerbAdjective));
            }

            /// <summary>
            /// Walks the templates in order and returns the first whose slots line up one-to-one
            /// with the words, or null. Each word must fit the slot at the same index, and the word
            /// count must equal the slot count, so [Verb GO, Noun BLUE CRATE] fits (VERB, NOUN) but
            /// not (VERB, NOUN, NOUN). With adjective_as_noun set, one adjective other than HUNGRY
            /// may fill a noun slot, so [Verb GO, Adjective BLUE] fails the strict pass but fits
            /// (VERB, NOUN) in the loose one.
            /// </summary>
            public static Template pickTemplate(List<Word> transmission, bool adjective_as_noun = false)
            {
                if (templates == null)
                    fillTemplates ();
                
                foreach (Template t in templates)
                {
                    // Index of the next slot to fill; after the word loop it equals the number of
                    // slots used.
                    int i = 0;
                    bool match = true;
                    // Set once an adjective has filled a noun slot, so a second adjective cannot
                    // do the same within this template.
                    bool ada_hack = false;
                    foreach (Word w in transmission)
                    {
                        // More words than slots means this template is too short.
                        if (i >= t.items.Count)
                        {
                            match = false;
                            break;
                        }

                        int word_type = t.items[i++];
                        if (word_type == NOUN && w is Noun)
                            continue;
                        else if (word_type == ADJECTIVE && w is Adjective)
                            continue;
                        else if (word_type == NOUN && w is Adjective && adjective_as_noun && (w as Adjective).word != HUNGRY && !ada_hack)
                        {
                            ada_hack = true;
                            continue;
                        }
                        else if (word_type == VERB && w is Verb)
                            continue;
                        else if (word_type == MISC && w is Misc)
                            continue;
                        else if (word_type == T_NOT && w.word == NOT)
                            continue;
                        else if (word_type == T_INQUIRY && w.word == INQUIRY)
                            continue;
                        else
                        {
                            match = false;
                            break;
                        }
                    }

                    // Fewer words than slots leaves i below items.Count, so an empty transmission
                    // matches no template.
                    if (match && i == t.items.Count)
                        return t;
                }
                return null;
            }

            /// <summary>
            /// Gives the narration phrase for a noun from the frog's side: ME is the player ("you")
            /// and YOU is the frog ("itself"). Any crate not modified BLUE reads as the red one, a
            /// key always reads as the blue key, and nouns outside these branches give null.
            /// </summary>
            public static string theNoun(Noun n)
            {
                if (n.word == CRATE)
                {
                    if (n.modifier == BLUE)
                        return "the blue crate";
                    else
                        return "the red crate";
                }
                else if (n.word == KEY)
                    return "the blue key";
                else if (n.word == ME)
                    return "you";
                else if (n.word == YOU)
                    return "itself";
                else if (n.word == WIFE)
                    return "the picture of a cat in a wedding dress";
                else if (n.word == WATER)
                    return "the water separating you";
                else if (n.word == FISH)
                    return "the goldfish swimming in a bowl behind it";
                else if (n.word == FRUIT)
                    return "the fruit you gave it";
                else if (n.word == GORILLA)
                    return "the gorilla";
                return null;
            }

            /// <summary>
            /// True for the five nouns that can act; respondNounNoun and respondNounVerbNoun use
            /// this to put the acting noun first.
            /// </summary>
            public static bool animate(Noun n)
            {
                return n.word == WIFE || n.word == FISH || n.word == GORILLA || n.word == ME || n.word == YOU;
            }

            /// <summary>
            /// Decides whether a noun with its modifier names something present in the current
            /// state. A bare noun exists unless it is GORILLA, which returns false at the first
            /// test, so the scared_of_gorilla check below only ever sees a modified gorilla. With a
            /// modifier, ME exists only in the player's colour (RED ME is true only while
            /// player_red), and WIFE exists only as HUNGRY WIFE while scared_of_wife.
            /// </summary>
            public static bool nounExists(Noun n)
            {
                if (n.modifier == NONE)
                    return n.word != GORILLA;
                else if (n.word == CRATE)
                    return (n.modifier == BLUE || n.modifier == RED);
                else if (n.word == KEY)
                    return n.modifier == BLUE;
                else if (n.word == ME)
                {
                    if (n.modifier == BLUE && player_red)
                        return false;
                    if (n.modifier == RED && !player_red)
                        return false;
                    return true;
                }
                else if (n.word == YOU)
                    return false;
                else if (n.word == WIFE)
                    return n.modifier == HUNGRY && scared_of_wife;
                else if (n.word == WATER)
                    return  n.modifier == BLUE;
                else if (n.word == FISH)
                    return false;
                else if (n.word == FRUIT)
                    return false;
                else if (n.word == GORILLA)
                    return scared_of_gorilla;
                // Only codes outside the nine nouns reach this line.
                return false;
            }

            /// <summary>
            /// Answers whether adjective a truly describes noun n; the NOT-adjective responder
            /// relies on it. A modifier equal to the adjective counts at once, so a BLUE CRATE is
            /// BLUE. An unmodified CRATE is both RED and BLUE, since only the opposite modifier
            /// rules a colour out, while WATER and KEY are always BLUE. HUNGRY always applies to
            /// the gorilla, and to the wife only while scared_of_wife.
            /// </summary>
            public static bool isNounAdjective(Noun n, Adjective a)
            {
                if (a.word == n.modifier)
                    return true;
                else if (a.word == HUNGRY)
                {
                    if (n.word == GORILLA)
                        return true;
                    else if (n.word == WIFE)
                        return scared_of_wife;
                    else
                        return false;
                }
                else if (a.word == RED)
                {
                    if (n.word == ME)
                        return player_red;
                    else if (n.word == CRATE && n.modifier != BLUE)
                        return true;
                    return false;
                }
                else if (a.word == BLUE)
                {
                    if (n.word == ME)
                        return !player_red;
                    else if (n.word == CRATE && n.modifier != RED)
                        return true;
                    else if (n.word == WATER || n.word == KEY)
                        return true;
                    return false;
                }
                return false;
            }

            /// <summary>
            /// Lets a responder answer by rephrasing: the codes go back through respondTo as a new
            /// utterance, and the reply text is whatever the responder for that rephrasing
            /// produces. respondTo drops NONE arguments, so wrapResponse(GORILLA) is a one-word
            /// utterance. The nested call runs the full pipeline, so any flags or current_action it
            /// sets take effect as well.
            /// </summary>
            public static Response wrapResponse(int a, int b = NONE, int c = NONE)
            {
                return new Response (0, respondTo (a, b, c));
            }

            /// <summary>
            /// Flattens Word objects back to codes, writing a noun's modifier before the noun so
            /// the nested parse rebuilds the same Noun: Noun(BLUE, KEY) becomes [BLUE, KEY].
            /// </summary>
            public static Response wrapResponse(Word a, Word b = null, Word c = null)
            {
                List<int> response = new List<int>();
                if (a != null)
                {
                    if (a is Noun && (a as Noun).modifier != NONE)
                        response.Add((a as Noun).modifier);
                    response.Add(a.word);
                }
                if (b != null)
                {
                    if (b is Noun && (b as Noun).modifier != NONE)
                        response.Add((b as Noun).modifier);
                    response.Add(b.word);
                }
                if (c != null)
                {
                    if (c is Noun && (c as Noun).modifier != NONE)
                        response.Add((c as Noun).modifier);
                    response.Add(c.word);
                }
                return new Response(0, respondTo(response));
            }

            /// <summary>
            /// Answers a lone noun by having the frog point at, or hold up, the thing and name it.
            /// Every unmodified noun returns inside one of the branches, so the final fallback only
            /// sees a modified noun that has no line of its own.
            /// </summary>
            public static Response respondNoun(Transmission t)
            {
                Noun n = (Noun) t.parsed_words[0];

                if (n.word == CRATE)
                {
                    if (n.modifier == RED)
                        return new Response (0, "The frog gestures at the red crate. \"RED CRATE,\" it says.");
                    else
                        return new Response (0, "The frog gestures at the blue crate. \"BLUE CRATE,\" it says.");
                }
                else if (n.word == KEY)
                {
                    // A key with any other modifier falls through to the fallback below.
                    if (n.modifier == BLUE || n.modifier == NONE) 
                    {
                        if (has_blue_key)
                            return new Response (0, "The frog holds up the blue key. \"BLUE KEY,\" it says.");
                        else
                            return new Response (0, "The frog gestures at the blue key. \"BLUE KEY,\" it says.");
                    }
                }
                else if (n.word == ME && n.modifier == NONE)
                    return new Response (0, "The frog gestures at you. \"YOU,\" it says.");
                else if (n.word == YOU && n.modifier == NONE)
                    return new Response (0, "The frog gestures at itself. \"ME,\" it says.");
                else if (n.word == WIFE)
                {
                    if (scared_of_wife)
                        return new Response (0, "The frog shows you a picture of a cat in a wedding dress. \"WIFE HUNGRY NOT WANT FRUIT,\" it laments.");
                    else
                        return new Response (0, "The frog gestures at a picture of a cat in a wedding dress. \"WIFE,\" it says.");
                }
                else if (n.word == WATER && n.modifier == NONE)
                    return new Response (0, "The frog gestures at the water separating you. \"WATER,\" it says.");
                else if (n.word == FISH && n.modifier == NONE)
                    return new Response (0, "The frog gestures at the goldfish swimming in a bowl behind it. \"FISH,\" it says.");
                else if (n.word == FRUIT && n.modifier == NONE)
                    return new Response (0, "The frog nods and holds up the fruit you gave it. \"FRUIT,\" it says.");
                else if (n.word == GORILLA)
                {
                    if (scared_of_gorilla)
                        return new Response (0, "The frog stares at the gorilla. \"GORILLA HUNGRY WANT ME,\" it laments.");
                    else
                        return new Response (0, "The frog looks around, startled, then looks annoyed. \"NOT GORILLA,\" it says.");
                }

                // Rephrases a modified noun as the noun followed by its adjective, e.g. Noun(RED,
                // KEY) becomes [KEY, RED]. That reparses as two words and goes to
                // respondNounAdjective, which answers whether the key is red.
                return wrapResponse (n.word, n.modifier);
            }

            /// <summary>
            /// Only THANKS gets an answer; any other lone verb returns null, which response() turns
            /// into the confused echo.
            /// </summary>
            public static Response respondVerb(Transmission t)
            {
                Verb v = (Verb) t.parsed_words[0];

                if (v.word == THANKS)
                    return new Response (0, "The frog bows graciously.");

                return null;
            }

            /// <summary>
            /// Guesses what the adjective points at and answers as if that noun had been said. RED
            /// becomes RED CRATE for respondNoun, BLUE becomes BLUE KEY once the frog holds the
            /// key, and HUNGRY becomes WANT FRUIT for respondVerbNoun.
            /// </summary>
            public static Response respondAdjective(Transmission t)
            {
                Adjective adj = (Adjective) t.parsed_words[0];

                if (adj.word == RED)
                    return wrapResponse (RED, CRATE);
                else if (adj.word == BLUE)
                {
                    if (has_blue_key)
                        return wrapResponse (BLUE, KEY);
                    else
                        return new Response (0, "The frog glances at the blue crate. \"BLUE CRATE BLUE KEY INQUIRY,\" it says.");
                }
                else if (adj.word == HUNGRY)
                    return wrapResponse (WANT, FRUIT);

                return null;
            }

            /// <summary>
            /// Answers two nouns side by side. While the gorilla or the wife problem is active,
            /// naming the fruit with the gorilla, or the fish with the wife, in either order, is
            /// rephrased as a noun-verb-noun command; respondNounVerbNoun then carries that command
            /// out and feeds them. Otherwise the frog says whether the two nouns are the same
            /// thing.
            /// </summary>
            public static Response respondNounNoun(Transmission t)
            {
                Noun first = (Noun) t.parsed_words[0];
                Noun second = (Noun) t.parsed_words[1];

                if (((first.word == FRUIT && second.word == GORILLA) || (first.word == GORILLA && second.word == FRUIT)) && scared_of_gorilla)
                    return wrapResponse (FRUIT, GO, GORILLA);

                if (((first.word == FISH && second.word == WIFE) || (first.word == WIFE && second.word == FISH)) && scared_of_wife)
                    return wrapResponse (FISH, GO, WIFE);

                // Puts an animate noun first so the answer is phrased about it; two animate or two
                // inanimate nouns keep their order.
                if (animate (second) && !animate (first))
                {
                    Noun oops = first;
                    first = second;
                    second = oops;
                }

                // An absent first noun is restated alone with its modifier after it, which sends a
                // bare GORILLA to respondNoun and a modified noun to respondNounAdjective. The
                // sameness test compares word codes only, so RED CRATE BLUE CRATE gets a nod.
                if (!nounExists (first))
                    return wrapResponse (first.word, first.modifier);
                else if (first.word == second.word)
                    return new Response (0, "The frog nods and responds as if talking to a small child. \"" + toEnglish (swapYouMe (first.word)) + " " + toEnglish (swapYouMe (second.word)) + ",\" it says."); 
                else
                    return new Response (0, "The frog shakes its head and responds as if talking to a small child. \"" + toEnglish (swapYouMe (first.word)) + " NOT " + toEnglish (swapYouMe (second.word)) + ",\" it says."); 
            }

            /// <summary>
            /// Handles NOT followed by a noun, with or without INQUIRY; the noun is at index 1
            /// because NOT, parsed as Misc, is at index 0. A noun that exists is answered as if it
            /// had been named. An absent modified noun is rephrased as noun NOT adjective, e.g.
            /// [KEY, NOT, RED], which respondNounNotAdjective answers with a nod.
            /// </summary>
            public static Response respondNotNoun(Transmission t)
            {
                Noun n = (Noun) t.parsed_words[1];
                if (n.word == GORILLA)
                {
                    if (scared_of_gorilla)
                        return wrapResponse (GORILLA);
                    else
                        return new Response (0, "The frog looks around carefully and then nods. \"NOT GORILLA,\" it says.");
                }
                else if (nounExists(n))
                    return wrapResponse ((Word) n);
                else if (n.modifier == NONE)
                    return new Response (0, "The frog looks around and then nods. \"NOT " + toEnglish(n.word) + ",\" it says.");
                else
                    return wrapResponse (n.word, NOT, n.modifier);
            } 

            /// <summary>
            /// WANT THANKS becomes THANKS ME, which respondVerbNoun answers; HAVE THANKS becomes a
            /// lone THANKS, which makes the frog bow.
            /// </summary>
            public static Response respondVerbVerb(Transmission t)
            {
                Verb first = (Verb) t.parsed_words[0];
                Verb second = (Verb) t.parsed_words[1];

                if (first.word == WANT && second.word == THANKS)
                    return wrapResponse (THANKS, ME);
                else if (first.word == HAVE && second.word == THANKS)
                    return wrapResponse (THANKS);

                return null;
            }

            /// <summary>
            /// Turns a verb-noun question into a statement about the frog: GO WATER INQUIRY becomes
            /// YOU GO WATER. respondNounVerbNoun passes that on as the command GO WATER, so asking
            /// the question makes the frog act.
            /// </summary>
            public static Response respondVerbNounInquiry(Transmission t)
            {
                Verb v = (Verb) t.parsed_words[0];
                Noun n = (Noun) t.parsed_words[1];

                return wrapResponse (YOU, v.word, n.word);
            }

            /// <summary>
            /// Answers a verb applied to a noun and drives most of the puzzle: the GO commands set
            /// current_action along with the crate, key, gorilla and wife flags. The HAVE and WANT
            /// block always returns, so the THANKS and GO blocks only see those two verbs. A GO
            /// with a noun that has no branch here, such as FRUIT, returns null and gets the
            /// confused echo.
            /// </summary>
            public static Response respondVerbNoun(Transmission t)
            {
                Verb first = (Verb) t.parsed_words[0];
                Noun second = (Noun) t.parsed_words[1];

                // WANT YOU runs a chain of rephrasings (HUNGRY INQUIRY, then YOU HUNGRY, then YOU
                // WANT FRUIT) that ends with the frog holding up the fruit and saying HAVE FRUIT.
                if (first.word == HAVE || first.word == WANT)
                {
                    if (first.word == WANT)
                    {
                        if (second.word == WIFE || second.word == FISH)
                            return new Response (0, "The frog looks protectively at " + theNoun (second) + ". \"YOU NOT HAVE " + toEnglish (second.word) + ",\" it says.");                            
                    }
                    if (first.word == WANT && second.word == FRUIT)
                    {
                        // Fruit in the player's hand is checked before fruit lying in the room;
                        // respondTo has just refreshed player and room.
                        if (player.fruit > 0)
                            return new Response (0, "The frog looks at the fruit you're holding. \"YOU HAVE FRUIT,\" it says.");
                        else if (room.findEntity<Fruit>() != null)
                            return new Response (0, "The frog looks at the fruit behind you. \"YOU HAVE FRUIT,\" it says.");
                        else
                            return new Response (0, "The frog gestures for you to leave the room. \"YOU GO FRUIT,\" it says.");
                    }
                    else if (first.word == HAVE && second.word == FRUIT)
                    {
                        if (player.fruit > 0)
                            return new Response (0, "The frog looks at the fruit you're holding and nods. \"YOU HAVE FRUIT,\" it says.");
                        else if (room.findEntity<Fruit>() != null)
                            return new Response (0, "The frog looks at the fruit behind you and nods. \"YOU HAVE FRUIT,\" it says.");
                        else
                            return new Response (0, "The frog looks at you. \"YOU NOT HAVE FRUIT,\" it says.");                            
                    }
                    else if (second.word == GORILLA && first.word == WANT)
                        return new Response (0, "The frog looks at you, annoyed, \"NOT WANT GORILLA,\" it says.");
                    else if (second.word == YOU && first.word == WANT)
                        return wrapResponse (HUNGRY, INQUIRY);
                    // Any other wanted or held noun is answered by naming it, so WANT KEY gets
                    // respondNoun's line about the blue key.
                    return wrapResponse (second);
                }
                if (first.word == THANKS)
                {
                    if (second.word == FRUIT)
                        return new Response (0, "The frog holds up the fruit you gave it. \"THANKS FRUIT,\" it says, happily.");
                    if (second.word == ME)
                    {
                        if (fed_gorilla || fed_wife)
                            return new Response (0, "The frog looks at you gratefully. \"THANKS YOU,\" it says.");
                        else
                            return new Response (0, "The frog gives you a weird look. It sighs and says \"THANKS YOU.\"");
                    }
                    else if (second.word == GORILLA)
                        return new Response (0, "The frog looks at you, annoyed, \"NOT THANKS GORILLA,\" it says.");
                    else if (second.word == FISH)
                        return new Response (0, "The frog glances at the goldfish swimming in a bowl. \"THANKS FISH,\" it says.");
                    else if (second.word == WIFE)
                    {
                        if (scared_of_wife)
                            return new Response (0, "The frog looks at the picture of a cat in a wedding dress. \"WIFE HUNGRY NOT WANT FRUIT,\" it says, anxiously.");
                        else
                            return new Response (0, "The frog looks at the picture of a cat in a wedding dress. \"THANKS WIFE,\" it says happily.");
                    }
                    else if (second.word == YOU)
                        return wrapResponse (THANKS);
                    else
                        return new Response (0, "The frog glances at " + theNoun (second) + ". \"THANKS " + toEnglish (swapYouMe (second.word)) + " INQUIRY,\" it says, confused.");
                }
                if (first.word == GO)
                {
                    if (second.word == KEY)
                    {
                        // The frog reaches the key only after both crates are pushed. Once it has
                        // the key, asking again rephrases as HAVE KEY INQUIRY, which passes
                        // through several nested responders and ends with the frog holding up the
                        // key.
                        if (blue_crate_pushed && green_crate_pushed)
                        {
                            if (has_blue_key)
                                return wrapResponse (HAVE, KEY, INQUIRY);
                            // Takes the key in the same step as setting the action, so the next GO
                            // KEY finds has_blue_key already set.
                            current_action = GET_BLUE_KEY;
                            has_blue_key = true;
                            return new Response (0, "The frog walks over and takes the blue key.");
                        }
                        return new Response (0, "The frog looks at the blue key, then at the water separating you, and shakes its head. \"NOT GO BLUE KEY WATER,\" it explains.");
                    }
                    else if (second.word == ME)
                        return new Response (0, "The frog looks at you, then at the water separating you, and shakes its head. \"NOT GO YOU WATER,\" it explains.");
                    else if (second.word == GORILLA)
                        return wrapResponse (GORILLA);
                    else if (second.word == WATER)
                    {
                        current_action = GO_WATER;
                        action_delay = 4;
                        return new Response (0, "The frog looks at the water, shrugs, and dives in.");
                    }
                    else if (second.word == FISH || second.word == WIFE)
                        return new Response (0, "The frog looks confused. \"" + toEnglish (second.word)  + " NOT GO,\" it says.");
                    else if (second.word == GORILLA)
                        return wrapResponse (GORILLA);
                    else if (second.word == CRATE)
                    {
                        // Pushing the blue crate is a one-time action; afterwards the frog only
                        // points at the crate.
                        if (second.modifier == BLUE)
                        {
                            if (blue_crate_pushed)
                                return new Response (0, "The frog gestures at the blue crate. \"BLUE CRATE GO,\" it says.");
                            current_action = PUSH_BLUE_CRATE;
                            blue_crate_pushed = true;
                            return new Response (0, "The frog walks over and pushes the blue crate.");
                        }
                        else if (second.modifier == RED)
                        {
                            // The red crate gates the main sequence, with tests in this order:
                            // already pushed, gorilla present, wife call pending, then progress.
                            // Holding the key with nothing fed yet, the frog unlocks the blue door
                            // and scared_of_gorilla turns on. After the gorilla is fed, the next
                            // try brings the wife's call (scared_of_wife, PACE, delay 20). After
                            // the wife is fed, the crate is finally pushed.
                            if (red_crate_pushed)
                                return new Response (0, "The frog gestures at the red crate. \"RED CRATE GO,\" it says.");
                            if (scared_of_gorilla)
                                return wrapResponse (GORILLA);
                            if (scared_of_wife)
                                return wrapResponse (WIFE);
                            if (fed_gorilla == true)
                            {
                                if (fed_wife == true)
                                {
                                    current_action = PUSH_RED_CRATE;
                                    red_crate_pushed = true;
                                    return new Response (0, "The frog walks over and pushes the red crate.");
                                }
                                else
                                {
                                    scared_of_wife = true;
                                    action_delay = 20;
                                    current_action = PACE;
                                    return new Response (0, "Before the frog can reach the red crate, it receives a call on its mobile phone. It speaks for a moment, getting progressively more upset, then hangs up. \"WIFE HUNGRY NOT WANT FRUIT,\" it says to you.");
                                }
                            }
                            else if (!has_blue_key)
                                return new Response (0, "The frog looks at the blue door. \"WANT BLUE KEY,\" it says.");
                            scared_of_gorilla = true;
                            current_action = UNLOCK_BLUE_DOOR;
                            return new Response (0, "The frog walks over and unlocks the blue door.");
                        }
                        else
                            return new Response (0, "The frog glances at the blue crate. \"BLUE CRATE RED CRATE INQUIRY,\" it says.");
                    }
                }
                // Reached by a THANKS or GO whose block had no branch for the noun.
                return null;
            }

            /// <summary>
            /// An inanimate noun before a verb is read as the verb applied to that noun, e.g. KEY
            /// GO becomes GO KEY for respondVerbNoun. The gorilla gets its usual line, and any
            /// other animate subject returns null.
            /// </summary>
            public static Response respondNounVerb(Transmission t)
            {
                Noun first = (Noun) t.parsed_words[0];
                Verb second = (Verb) t.parsed_words[1];

                if (!animate (first))
                    return wrapResponse ((Word) second, (Word) first);
                else if (first.word == GORILLA)
                    return wrapResponse (GORILLA);

                return null;
            }

            /// <summary>
            /// Answers whether a noun has a quality, also for the INQUIRY form. An absent noun is
            /// restated alone; a modified one then goes through respondNoun and comes back here as
            /// noun followed by adjective.
            /// </summary>
            public static Response respondNounAdjective(Transmission t)
            {
                Noun first = (Noun) t.parsed_words[0];
                Adjective second = (Adjective) t.parsed_words[1];

                if (!nounExists (first))
                    return wrapResponse (first);
                // When the noun already carries a modifier, the answer only compares that modifier
                // with the adjective, so BLUE CRATE RED gets a head shake.
                if (first.modifier != NONE)
                {
                    if (first.modifier == second.word)
                        return new Response (0, "The frog glance at " + theNoun (first) + " and nods. \"" + toEnglish (first.modifier) + " " + toEnglish (swapYouMe (first.word)) + " " + toEnglish (second.word) + ",\" it says."); 
                    else
                        return new Response (0, "The frog glance at " + theNoun (first) + " and shakes its head. \"" + toEnglish (first.modifier) + " " + toEnglish (swapYouMe (first.word)) + " NOT " + toEnglish (second.word) + ",\" it says.");
                }
                // Hunger about the player or the frog is turned into wanting fruit.
                if (first.word == ME && second.word == HUNGRY)
                    return wrapResponse (WANT, FRUIT);
                else if (first.word == YOU && second.word == HUNGRY)
                    return wrapResponse (YOU, WANT, FRUIT);

                // Tries the adjective as the noun's modifier and asks nounExists; this edits the
                // Noun inside t.parsed_words, and theNoun then reads the edited value. WATER BLUE
                // exists and gets a nod, HUNGRY CRATE gets the crate line, and WATER RED gets a
                // head shake.
                first.modifier = second.word;
                if (nounExists (first))
                    return new Response (0, "The frog glances at " + theNoun (first) + " and nods. \"" + toEnglish (swapYouMe (first.word)) + " " + toEnglish (second.word) + ",\" it says.");
                else if (first.word == CRATE)
                    return new Response (0, "The frog glances at " + theNoun (first) + ". \"NOT HUNGRY CRATE,\" it says.");
                else
                    return new Response (0, "The frog glances at " + theNoun (first) + " and shakes its head. \"" + toEnglish (swapYouMe (first.word)) + " NOT " + toEnglish (second.word) + ",\" it says.");            
            }

            /// <summary>
            /// The adjective is at index 2, after the NOT. The frog nods when isNounAdjective says
            /// the quality does not apply and shakes its head when it does; ME NOT HUNGRY gets a
            /// shrug instead.
            /// </summary>
            public static Response respondNounNotAdjective(Transmission t)
            {
                Noun first = (Noun) t.parsed_words[0];
                Adjective second = (Adjective) t.parsed_words[2];

                if (first.word == ME && second.word == HUNGRY)
                    return new Response (0, "The frog shrugs. \"YOU HUNGRY INQUIRY,\" it says.");

               if (isNounAdjective (first, second))
                    return new Response (0, "The frog shakes its head. \"" + toEnglish (swapYouMe (first.word)) + " " + toEnglish (second.word) + ",\" it says."); 
                else
                    return new Response (0, "The frog nods. \"" + toEnglish (swapYouMe (first.word)) + " NOT " + toEnglish (second.word) + ",\" it says."); 
            }

            /// <summary>
            /// A bare CRATE question is answered with the red crate; anything else is answered like
            /// the noun alone.
            /// </summary>
            public static Response respondNounInquiry(Transmission t)
            {
                Noun first = (Noun) t.parsed_words[0];
                if (first.word == CRATE && first.modifier == NONE)
                    return wrapResponse (RED, CRATE);
                return respondNoun (t);
            }

            /// <summary>
            /// WANT verb noun becomes the statement ME verb noun for respondNounVerbNoun; HAVE
            /// THANKS noun becomes THANKS noun. Any other combination returns null.
            /// </summary>
            public static Response respondVerbVerbNoun(Transmission t)
            {
                Verb first = (Verb) t.parsed_words[0];
                Verb second = (Verb) t.parsed_words[1];
                Noun third = (Noun) t.parsed_words[2];

                if (first.word == WANT)
                    return wrapResponse (ME, second.word, third.word);
                else if (first.word == HAVE && second.word == THANKS)
                    return wrapResponse (THANKS, third.word);

                return null;
            }

            /// <summary>
            /// Asks the frog about itself: BLUE INQUIRY becomes YOU BLUE. respondNounAdjective
            /// answers that with ME NOT BLUE, because nounExists rejects any modified YOU.
            /// </summary>
            public static Response respondAdjectiveInquiry(Transmission t)
            {
                return wrapResponse (YOU, t.parsed_words[0].word);
            }

            /// <summary>
            /// Indices are shifted by one because NOT comes first. NOT HAVE with anything but the
            /// gorilla is restated as HAVE noun for respondVerbNoun.
            /// </summary>
            public static Response respondNotVerbNoun(Transmission t)
            {
                Verb v = (Verb) t.parsed_words[1];
                Noun n = (Noun) t.parsed_words[2];

                if (v.word == GO)
                    return new Response (0, "The frog shrugs. \"NOT GO,\" it says.");
                else if (v.word == HAVE)
                {
                    if (n.word == GORILLA)
                    {
                        if (scared_of_gorilla)
                            return new Response (0, "The frog gestures wildly at the gorilla. \"HAVE GORILLA,\" it says.");
                        else 
                            return new Response (0, "The frog looks around carefully and nods. \"NOT HAVE GORILLA,\" it says.");
                    }
                    else
                        return wrapResponse (v, n);
                }
                else if (v.word == WANT)
                {
                    if (n.word == GORILLA)
                        return new Response (0, "The frog nods enthusiastically. \"NOT WANT GORILLA,\" it says.");
                    else
                        return new Response (0, "The frog shrugs. \"NOT WANT,\" it says.");
                }
                else if (v.word == THANKS)
                {
                    if (n.word == WIFE || n.word == FRUIT || n.word == FISH)
                        return new Response (0, "The frog shakes its head. \"THANKS " + toEnglish (n.word) + ",\" it says.");
                    else if (n.word == GORILLA)
                        return new Response (0, "The frog nods. \"NOT THANKS GORILLA,\" it says.");
                    else
                        return new Response (0, "The frog shrugs. \"NOT THANKS,\" it says.");
                }

                return null;
            }

            /// <summary>
            /// Mirrors the final comparison in respondNounNoun with nod and shake swapped, since
            /// the NOT inverts the claim; existence and modifiers are not consulted.
            /// </summary>
            public static Response respondNounNotNoun(Transmission t)
            {
                Noun first = (Noun) t.parsed_words[0];
                Noun second = (Noun) t.parsed_words[2];

                if (first.word == second.word)
                    return new Response (0, "The frog shakes its head and responds as if talking to a small child. \"" + toEnglish (swapYouMe (first.word)) + " " + toEnglish (swapYouMe (second.word)) + ",\" it says."); 
                else
                    return new Response (0, "The frog nods and responds as if talking to a small child. \"" + toEnglish (swapYouMe (first.word)) + " NOT " + toEnglish (swapYouMe (second.word)) + ",\" it says."); 
            }

            /// <summary>
            /// YOU NOT adjective parses as noun, NOT, adjective, so respondNounNotAdjective answers
            /// it.
            /// </summary>
            public static Response respondNotAdjectiveInquiry(Transmission t)
            {
                return wrapResponse (YOU, NOT, t.parsed_words[1].word);
            }

            /// <summary>
            /// A two-word NOT verb fits no template in the list, so the nested call ends in the
            /// confused echo, e.g. "NOT GO INQUIRY".
            /// </summary>
            public static Response respondNotVerbInquiry(Transmission t)
            {
                return wrapResponse (NOT, t.parsed_words[1].word);
            }

            /// <summary>
            /// Handles subject-verb-object statements and carries out both feeding steps. FISH with
            /// WIFE in either order settles a pending wife call. GORILLA with FRUIT, in either
            /// order, feeds the gorilla while it is present. Otherwise the reply depends on the
            /// subject: ME statements become the player's own verb-noun or THANKS, YOU statements
            /// become commands or claims about the frog, and FISH and WIFE get agreement or
            /// disagreement.
            /// </summary>
            public static Response respondNounVerbNoun(Transmission t)
            {
                Noun first = (Noun) t.parsed_words[0];
                Noun second = (Noun) t.parsed_words[2];
                int v = t.parsed_words[1].word;

                if ((first.word == WIFE && second.word == FISH) || (first.word == FISH && second.word == WIFE))
                {
                    if (scared_of_wife && !fed_wife)
                    {
                        scared_of_wife = false;
                        fed_wife = true;
                        current_action = RECENTER;
                        return new Response(0, "The frog looks at you, appalled. It makes a call on its mobile phone, speaks for a moment, and looks relieved. \"WIFE THANKS FISH,\" it says.");
                    }
                }
                // Only an inanimate subject with an animate object is swapped, so FRUIT GO GORILLA
                // reaches the gorilla branch with FRUIT as its object.
                if (!animate (first) && animate (second))
                {
                    Noun swap = first;
                    first = second;
                    second = swap;
                }

                if (first.word == ME)
                {
                    // ME HAVE KEY becomes HAVE KEY for respondVerbNoun.
                    if (v == HAVE || v == WANT)
                        return wrapResponse ((Word) t.parsed_words[1], second);
                    else if (v == GO)
                    {
                        if (second.word == ME)
                            return null;
                        return wrapResponse (ME, GO);
                    }
                    else 
                        return wrapResponse (THANKS, second.word);
                }
                else if (first.word == YOU)
                {
                    // For HAVE or WANT, the frog describes its own holdings: HAVE FRUIT names the
                    // fruit, a modified object becomes a question about the modifier, and a bare
                    // one is restated as HAVE noun. Any other verb is passed on as a command, so
                    // YOU GO WATER becomes GO WATER.
                    if (v == HAVE || v == WANT)
                    {
                        if (second.word == FRUIT)
                        {
                            if (v == HAVE)
                                return wrapResponse (FRUIT);
                            else
                                return new Response (0, "The frog shakes its head and holds up the fruit you gave it. \"HAVE FRUIT,\" it says.");
                        }
                        else if (second.modifier != NONE)
                            return wrapResponse (HAVE, second.modifier, INQUIRY);
                        else
                            return wrapResponse (HAVE, second.word);
                    }
                    else 
                        return wrapResponse ((Word) t.parsed_words[1], second);
                }
                else if (first.word == FISH)
                {
                    // The fish agrees only when the object is the player, the wife or water; FISH
                    // with FISH as object gets an odd look instead.
                    if (v == GO)
                        return new Response (0, "The frog looks at " + theNoun (first) + ", confused. \"FISH NOT GO,\" it says.");
                    else if (second.word == FISH)
                        return new Response (0, "The frog gives you an odd look. \"FISH " + toEnglish (v) + " WATER,\" it says"); 
                    else if (second.word == YOU || second.word == WIFE || second.word == WATER)
                        return new Response (0, "The frog looks at " + theNoun (first) + ", nodding. \"FISH " + toEnglish (v) + " " + toEnglish (swapYouMe (second.word)) + ",\" it says."); 
                    else
                        return new Response (0, "The frog looks at " + theNoun (first) + ", brow furrowed. \"FISH NOT " + toEnglish (v) + " " + toEnglish (second.word) + ",\" it says."); 
                }
                else if (first.word == WIFE)
                {
                    if (v == GO)
                        return new Response (0, "The frog looks at " + theNoun (first) + ", confused. \"WIFE GO INQUIRY,\" it says.");
                    else if (second.word == WIFE)
                        return new Response (0, "The frog gives you an odd look. \"WIFE " + toEnglish (v) + " ME,\" it says"); 
                    else if (second.word == YOU || second.word == WIFE)
                        return new Response (0, "The frog looks at " + theNoun (first) + ", nodding. \"WIFE " + toEnglish (v) + " " + toEnglish (swapYouMe (second.word)) + ",\" it says."); 
                    else
                        return new Response (0, "The frog looks at " + theNoun (first) + ", brow furrowed. \"WIFE NOT " + toEnglish (v) + " " + toEnglish (second.word) + ",\" it says."); 
                }
                else if (first.word == GORILLA)
                {
                    // Feeding needs scared_of_gorilla; it clears that flag and sets fed_gorilla,
                    // which the red crate checks next.
                    if (second.word == FRUIT && scared_of_gorilla)
                    {
                        scared_of_gorilla = false;
                        fed_gorilla = true;
                        current_action = FEED_GORILLA;
                        return new Response (0, "The frog looks at you like you're crazy, but tosses the fruit you gave it to the gorilla, who eats it and wanders off. The frog looks at you gratefully.");
                    }
                    return wrapResponse (GORILLA);
                }
                else
                    return new Response (0, "The frog looks at " + theNoun (first) + ", confused. \"" + toEnglish (first.word) + " NOT " + toEnglish (v) + ",\" it says."); 
            }

            /// <summary>
            /// Reorders verb-noun-noun into noun-verb-noun for respondNounVerbNoun, e.g. GO GORILLA
            /// FRUIT becomes GORILLA GO FRUIT, which feeds the gorilla while it is present.
            /// </summary>
            public static Response respondVerbNounNoun(Transmission t)
            {
                return wrapResponse (t.parsed_words[1].word, t.parsed_words[0].word, t.parsed_words[2].word);
            }

            /// <summary>
            /// WANT verb adjective becomes ME verb adjective; any other first verb returns null.
            /// </summary>
            public static Response respondVerbVerbAdjective(Transmission t)
            {
                if (t.parsed_words[0].word == WANT)
                    return wrapResponse (ME, t.parsed_words[1].word, t.parsed_words[2].word);

                return null;
            }

            /// <summary>
            /// Signature shared by every template handler; a null result means the handler has no
            /// answer and the echo is used.
            /// </summary>
            public delegate Response Responder(Transmission t);
        }

        /// <summary>
        /// Base of the parsed words; pickTemplate tells the kinds apart with type tests, not with
        /// word_type.
        /// </summary>
        public class Word
        {
            public Word() {  }
            public int word_type; // NONE, NOUN, ADJECTIVE, VERB or MISC
            public int word; // The word itself
        }

        public class Noun : Word
        {
            /// <summary>
            /// Takes the adjective first, as it is spoken; NONE means the noun is unmodified.
            /// </summary>
            public Noun(int adjective, int noun)
            {
                word_type = NOUN;
                word = noun;
                modifier = adjective;
            }

            public int modifier; // Adjective
        }

        public class Adjective : Word
        {
            public Adjective(int adjective)
            {
                word = adjective;
                word_type = ADJECTIVE;
            }
        }

        public class Verb : Word
        {
            public Verb(int verb)
            {
                word = verb;
                word_type = VERB;
            }
        }

        public class Misc : Word
        {
            public Misc(int misc)
            {
                word = misc;
                word_type = MISC;
            }
        }

        /// <summary>
        /// Carries a reply string and a priority; every construction in this class passes priority
        /// 0.
        /// </summary>
        public class Response
        {
            public Response(int priority, string s)
            {
                response = s;
                this.priority = priority;
            }

            public string response;
            public int priority;
        }
           
        /// <summary>
        /// One utterance: the raw codes, their parsed form and the chosen template. Constructing it
        /// normalises the codes, and createResponse does the rest.
        /// </summary>
        public class Transmission
        {
            /// <summary>
            /// Stores the caller's list itself, so dumbRewrite's edits change that list.
            /// respondTo(int, ...) and disambiguateAdjective always pass a freshly built list.
            /// </summary>
            public Transmission(List<int> words)
            {
                this.words = words;
                dumbRewrite ();
            }

            /// <summary>
            /// Normalises word order so common phrasings reach the template for their shape. Most
            /// rules fire only on three-word inputs and run in a fixed order: INQUIRY moves to the
            /// end before the patterns that expect it last, and a trailing NOT moves to the front
            /// after the swaps.
            /// </summary>
            private void dumbRewrite()
            {
                // Collapses repeated adjacent words; i-- after a removal rechecks the same
                // position, so GO GO GO WATER becomes GO WATER.
                for (int i = 0; i < words.Count - 1; ++i)
                    if (words [i] == words [i + 1])
                        words.RemoveAt (i--);

                // Noun noun verb becomes noun verb noun, e.g. GORILLA FRUIT GO becomes GORILLA GO
                // FRUIT.
                if (words.Count == 3  && nouns.Contains (words[0]) && nouns.Contains (words[1]) && verbs.Contains (words[2]))
                {
                    int swap = words [1];
                    words[1] = words[2];
                    words[2] = swap;
                }

                bool inquiry = false;
                // Removes every INQUIRY and appends one at the end, so INQUIRY CRATE becomes CRATE
                // INQUIRY.
                for (int i = 0; i < words.Count; ++i)
                {
                    if (words[i] == INQUIRY)
                    {
                        words.RemoveAt (i--);
                        inquiry = true;
                    }
                }

                if (inquiry)
                    words.Add(INQUIRY);     

                // X noun adjective becomes x adjective noun so that parse merges the pair, e.g. GO
                // CRATE RED becomes GO RED CRATE.
                if (words.Count == 3 && nouns.Contains (words[1]) && adjectives.Contains (words[2]))
                {
                    int swap = words [1];
                    words[1] = words[2];
                    words[2] = swap;
                }

                // WATER GO INQUIRY becomes GO WATER INQUIRY for respondVerbNounInquiry.
                if (words.Count == 3 && nouns.Contains (words[0]) && verbs.Contains (words[1]) && words[2] == INQUIRY)
                {
                    int swap = words [0];
                    words[0] = words[1];
                    words[1] = swap;
                }

                // GORILLA NOT INQUIRY becomes NOT GORILLA INQUIRY for respondNotNoun.
                if (words.Count == 3 && nouns.Contains (words[0]) && words[1] == NOT && words[2] == INQUIRY)
                {
                    int swap = words [0];
                    words[0] = words[1];
                    words[1] = swap;
                }

                // RED GO CRATE becomes GO RED CRATE.
                if (words.Count == 3 && adjectives.Contains (words[0]) && verbs.Contains (words[1]) && nouns.Contains (words[2]))
                {
                    int swap = words [0];
                    words[0] = words[1];
                    words[1] = swap;
                }

                // A trailing NOT negates the whole sentence: WANT GORILLA NOT becomes NOT WANT
                // GORILLA.
                if (words [words.Count - 1] == NOT)
                {
                    words.RemoveAt (words.Count - 1);
                    words.Insert (0, NOT);
                }

                // HUNGRY between two nouns reads as WANT: GORILLA HUNGRY FRUIT becomes GORILLA
                // WANT FRUIT.
                if (words.Count == 3 && nouns.Contains (words[0]) && words[1] == HUNGRY && nouns.Contains (words[2]))
                    words[1] = WANT;

                // HUNGRY before any noun but GORILLA reads as WANT, so HUNGRY FRUIT becomes WANT
                // FRUIT, while HUNGRY GORILLA stays and parses as a hungry gorilla.
                if (words.Count == 2 && words[0] == HUNGRY && nouns.Contains (words [1]) && words[1] != GORILLA)
                    words[0] = WANT;

                // The rewrites can put equal words side by side again, so duplicates are collapsed
                // once more.
                for (int i = 0; i < words.Count - 1; ++i)
                    if (words [i] == words [i + 1])
                        words.RemoveAt (i--);
            }

            /// <summary>
            /// Debug line listing each parsed word with its kind, then the reply prefixed with its
            /// responder's method name. It calls response(), so parse and template selection must
            /// come first.
            /// </summary>
            public string outputParsed()
            {
                string t = "[";
                foreach (FrogBrain.Word w in parsed_words)
                {
                    if (w is FrogBrain.Noun)
                        t += "Noun: ";
                    if (w is FrogBrain.Adjective)
                        t += "Adjective: ";
                    if (w is FrogBrain.Misc)
                        t += "Misc: ";
                    if (w is FrogBrain.Verb)
                        t += "Verb: ";
                    if (w is FrogBrain.Noun)
                        t += toEnglish((w as FrogBrain.Noun).modifier) + " ";
                    t += toEnglish(w.word) + " ";

                }
                t += "] ";
                t += response (true);
                return t;
            }

            /// <summary>
            /// Returns null, so response() always goes on to the template.
            /// </summary>
            public string twoWordResponse()
            {
                return null;
            }

            /// <summary>
            /// Needs parse to have run, and template set by createResponse. Runs the template's
            /// responder. With no template or a null answer, the frog repeats the words back as a
            /// question, with YOU and ME swapped to its side, e.g. parsed NOT GO echoes as NOT GO
            /// INQUIRY.
            /// </summary>
            public string response(bool show_responder = false)
            {
                string r = null;
                r = twoWordResponse ();
                if (r != null)
                    return r;
                string responder = "No template";
                if (template != null)
                {
                    // The method name is only used for the show_responder prefix.
                    responder = template.responder.Method.Name;
                    Response response = template.responder (this);
                    if (response != null)
                        r = response.response;
                }
                if (r == null)
                {
                    string yep = string.Empty;
                    foreach (FrogBrain.Word w in parsed_words)
                    {
                        if (w is FrogBrain.Noun)
                            yep += toEnglish((w as FrogBrain.Noun).modifier) + " ";
                        yep += toEnglish(swapYouMe (w.word)) + " ";
                    }
                    r = "The frog looks confused. \"" + yep + "INQUIRY,\" it says.";
                }
                if (show_responder)
                    return responder + ": " + r;
                return r;
            }

            /// <summary>
            /// Looks each code up in the four vocabulary lists, which share no codes; a code in
            /// none of them is dropped. An adjective directly followed by a noun is replaced by a
            /// single Noun carrying it as modifier, so [RED, CRATE, BLUE] gives Noun(RED, CRATE)
            /// then Adjective(BLUE).
            /// </summary>
            public void parse()
            {
                parsed_words = new List<Word>();
                foreach (int w in words)
                {
                    if (verbs.Contains (w))
                        parsed_words.Add (new Verb(w));
                    else if (misc.Contains (w))
                        parsed_words.Add (new Misc(w));
                    else if (adjectives.Contains (w))
                        parsed_words.Add (new Adjective(w));
                    else if (nouns.Contains (w))
                    {
                        // Only the word just before counts, so RED BLUE CRATE keeps RED as a
                        // separate Adjective.
                        if (parsed_words.Count > 0 && parsed_words[parsed_words.Count - 1] is Adjective)
                            parsed_words[parsed_words.Count - 1] = new Noun(parsed_words[parsed_words.Count - 1].word, w);
                        else
                            parsed_words.Add (new Noun(NONE, w));
                    }
                }
            }

            /// <summary>
            /// Used when an adjective left standing alone blocks every strict template. Rebuilds
            /// the codes, adds CRATE after a lone RED (or after BLUE once the frog has the key),
            /// and answers the new utterance through respondTo, e.g. GO RED becomes GO RED CRATE. A
            /// lone BLUE without the key, or HUNGRY, gets a fixed line instead.
            /// </summary>
            public string disambiguateAdjective()
            {
                List<int> transmission = new List<int>();
                foreach (FrogBrain.Word w in parsed_words)
                {
                    // Modifiers of nouns already built are written before their noun so they
                    // reparse unchanged.
                    if (w is FrogBrain.Noun && (w as FrogBrain.Noun).modifier != NONE)
                        transmission.Add((w as FrogBrain.Noun).modifier);
                    transmission.Add(w.word);

                    FrogBrain.Adjective a = w as FrogBrain.Adjective;
                    if (a != null)
                    {
                        if (a.word == RED)
                            transmission.Add (CRATE);
                        else if (a.word == BLUE)
                        {
                            if (has_blue_key)
                                transmission.Add (CRATE);
                            else
                                return "The frog glances at the blue crate. \"BLUE CRATE BLUE KEY INQUIRY,\" it says.";
                        }
                        else
                            return "The frog looks confused. \"HUNGRY INQUIRY,\" it says.";
                    }
                }
                return respondTo (transmission);
            }

            /// <summary>
            /// Parses, picks a strict template, and takes the crate-guessing route only when that
            /// fails but the loose adjective-as-noun match would succeed. Otherwise response()
            /// handles both a found template and none.
            /// </summary>
            public string createResponse(bool show_responder = false)
            {
                parse ();
                template = FrogBrain.Template.pickTemplate (parsed_words);
                if (template == null && FrogBrain.Template.pickTemplate (parsed_words, true) != null)
                    return disambiguateAdjective ();
                return response (show_responder);
            }

            public Template template;
            public List<Response> responses = new List<Response>();
            public List<int> words;
            public List<Word> parsed_words;
        }

        public Vect2i destination;
        public ArrayList responses = new ArrayList();

        /// <summary>
        /// Restores current_action to CATCH_FRUIT and each flag to its starting value.
        /// </summary>
        public static void resetBrain()
        {
            current_action = CATCH_FRUIT;

            noticed = false;
            eaten_fruit = false;
            scared_of_gorilla = false;
            fed_gorilla = false;
            fed_wife = false;
            green_crate_pushed = false;
            blue_crate_pushed = false;
            red_crate_pushed = false;
            scared_of_wife = false;
            has_blue_key = false;
            player_red = false;
        }
        
        /// <summary>
        /// Converts a pronoun between the player's and the frog's point of view, so the player's ME
        /// is spoken back as YOU.
        /// </summary>
        public static int swapYouMe(int w)
        {
            if (w == YOU)
                return ME;
            if (w == ME)
                return YOU;
            return w;
        }

        /// <summary>
        /// All 18 vocabulary codes; testAll and fromEnglish iterate over it.
        /// </summary>
        public static List<int> words = new List<int> { WANT, THANKS, CRATE, KEY, NOT, ME, HAVE, YOU, RED, WIFE, BLUE, HUNGRY, WATER, GO, INQUIRY, FISH, FRUIT, GORILLA };

        /// <summary>
        /// respondTo refreshes room and player from txt at the start of every call, so txt must be
        /// set before any conversation.
        /// </summary>
        public static Player player;
        public static Room room;
        public static TXTWorld txt;

        /// <summary>
        /// The four lists split the 18 codes between them; parse and dumbRewrite use them to
        /// classify words.
        /// </summary>
        public static List<int> nouns = new List<int> { CRATE, KEY, ME, YOU, WIFE, WATER, FISH, FRUIT, GORILLA };
        public static List<int> verbs = new List<int> { HAVE, WANT, GO, THANKS };
        public static List<int> adjectives = new List<int> { RED, HUNGRY, BLUE };
        public static List<int> misc = new List<int> { INQUIRY, NOT };

        /// <summary>
        /// Marks an absent modifier or an omitted word; no vocabulary code is 0, so it never stands
        /// for a real word.
        /// </summary>
        public const int NONE = 0;

        /// <summary>
        /// Slot kinds used in Template.items and Word.word_type.
        /// </summary>
        public const int NOUN = 0;
        public const int ADJECTIVE = 1;
        public const int VERB = 2;
        public const int MISC = 3;
        public const int T_NOT = 4;
        public const int T_INQUIRY = 5;

        /// <summary>
        /// Word codes; every value is distinct, so each code belongs to exactly one lookup list.
        /// </summary>
        public const int CRATE = 91;
        public const int KEY = 12;
        public const int NOT = 226;
        public const int ME = 141;
        public const int HAVE = 251;
        public const int YOU = 157;
        public const int RED = 21;
        public const int WIFE = 4;
        public const int WANT = 236;
        public const int BLUE = 232;
        public const int HUNGRY = 127;
        public const int WATER = 247;
        public const int GO = 24;
        public const int INQUIRY = 231;
        public const int FISH = 230;
        public const int FRUIT = 235;
        public const int THANKS = 13;
        public const int GORILLA = 5;

        /// <summary>
        /// Puzzle state shared by every responder; responders set these flags while building their
        /// replies.
        /// </summary>
        public static bool noticed = false;
        public static bool eaten_fruit = false;
        public static bool scared_of_gorilla = false;
        public static bool fed_gorilla = false;
        public static bool fed_wife = false;
        public static bool blue_crate_pushed = false;
        public static bool red_crate_pushed = false;
        public static bool green_crate_pushed = false;
        public static bool scared_of_wife = false;
        public static bool has_blue_key = false;
        public static bool player_red = false;

        /// <summary>
        /// Values for current_action; the GO and feeding responders set them along with their
        /// replies, and respondTo checks RETRIEVE_WATER and DONE.
        /// </summary>
        public const int CATCH_FRUIT = 1;
        public const int PUSH_BLUE_CRATE = 2;
        public const int GET_BLUE_KEY = 3;
        public const int UNLOCK_BLUE_DOOR = 4;
        public const int PUSH_RED_CRATE = 5;
        public const int FEED_GORILLA = 6;
        public const int GO_WATER = 7;
        public const int RECENTER = 8;
        public const int PACE = 9;
        public const int RETRIEVE_WATER = 10;
        public const int DONE = 11;

        /// <summary>
        /// respondTo refuses to talk while this is RETRIEVE_WATER or DONE.
        /// </summary>
        public static int current_action = CATCH_FRUIT;
        public static int action_delay = 0;
        
        /// <summary>
        /// Entry point for one utterance. In the RETRIEVE_WATER and DONE states the frog cannot be
        /// spoken to, and before the fruit is eaten it only repeats its request. These gates also
        /// apply to every nested call made through wrapResponse. show_responder prefixes the name
        /// of the responder that answered.
        /// </summary>
        public static String respondTo(List<int> t, bool show_responder = false)
        {
            // Reads the current room from txt on every call and finds the Player in it;
            // respondVerbNoun uses both for the fruit checks.
            room = txt.rooms[txt.current_room.x,txt.current_room.y] as Room;     
            player = room.findEntity<Player> ();
            if (current_action == RETRIEVE_WATER || current_action == DONE)
                return "You can't talk to the frog right now!";
            else if (!eaten_fruit)
                return "The frog ignores you and repeats \"HUNGRY WANT FRUIT,\" gesturing at the rotten fruit behind it.";
            
            // Constructing the Transmission already rewrites the list.
            Transmission transmission = new FrogBrain.Transmission (t);
            return transmission.createResponse (show_responder);
        }

        /// <summary>
        /// Packs one to three codes into a new list, skipping NONE, e.g. respondTo(GO, NONE, WATER)
        /// sends [GO, WATER].
        /// </summary>
        public static String respondTo(int a, int b = NONE, int c = NONE, bool show_responder = false)
        {
            List<int> response = new List<int>();
            response.Add(a);
            if (b != NONE)
                response.Add(b);
            if (c != NONE)
                response.Add(c);
            return respondTo(response, show_responder);
        }

        /// <summary>
        /// Converts reply text to the coded form. Text outside double quotes is copied as it is,
        /// and inside quotes each space-separated vocabulary word becomes one character whose value
        /// is its code. A trailing character that is not uppercase, such as the comma in WATER, is
        /// kept as punctuation after the code. Spaces inside quotes are dropped, and words not in
        /// the vocabulary vanish.
        /// </summary>
        public static string fromEnglish(string s)
        {
            string [] strs = s.Split ('"');
            string r = string.Empty;
            for (int k = 0; k < strs.Length; ++k)
            {
                if (k % 2 == 0)
                    r += strs[k];
                else
                {
                    string[] words = strs [k].Split (' ');
                    r += "\"";
                    foreach (string w in words)
                    {
                        string punctuation = string.Empty;
                        string word = w.Trim ();
                        // Only the last character is checked, so at most one trailing mark is
                        // split off.
                        if (w.Length > 0 && !char.IsUpper (word [word.Length - 1]))
                        {
                            punctuation += word [word.Length - 1];
                            word = word.Substring (0, word.Length - 1);
                        }
                        word = word.Trim ();
                        // Matches against toEnglish, so only exact uppercase vocabulary words are
                        // converted.
                        foreach (int i in FrogBrain.words)
                            if (toEnglish (i) == word)
                                r += (char) i;
                        r += punctuation;
                    }
                    r += "\"";
                }
            }
            return r;
        }

        /// <summary>
        /// Uppercase spelling of a code; null for NONE or any code outside the vocabulary.
        /// </summary>
        public static string toEnglish(int word)
        {
            if (word == FRUIT)
                return "FRUIT";
            if (word == WATER)
                return "WATER";
            if (word == KEY)
                return "KEY";
            if (word == YOU)
                return "YOU";
            if (word == ME)
                return "ME";
            if (word == CRATE)
                return "CRATE";
            if (word == RED)
                return "RED";
            if (word == BLUE)
                return "BLUE";
            if (word == WANT)
                return "WANT";
            if (word == GO)
                return "GO";
            if (word == NOT)
                return "NOT";
            if (word == INQUIRY)
                return "INQUIRY";
            if (word == HAVE)
                return "HAVE";
            if (word == WIFE)
                return "WIFE";
            if (word == HUNGRY)
                return "HUNGRY";
            if (word == FISH)
                return "FISH";
            if (word == GORILLA)
                return "GORILLA";
            if (word == THANKS)
                return "THANKS";
            return null;
        }

        /// <summary>
        /// Writes the reply to every one-, two- and three-word sequence of the vocabulary, 18 + 324
        /// + 5832 lines, each tagged with its responder, to responses.txt under
        /// Application.persistentDataPath. Responders change the static flags as they answer, so
        /// each line sees the state left by the lines before it, and nothing here resets it. Until
        /// eaten_fruit is set, every line is the same refusal.
        /// </summary>
        public static void testAll()
        {
            string t = string.Empty;
            foreach (int a in words)
                t += "[" + toEnglish(a) + "] " + respondTo(a, NONE, NONE, true) + "\n";
            foreach (int a in words)
                foreach (int b in words)
                    t += "[" + toEnglish(a) + " " + toEnglish(b) + "] " + respondTo(a, b, NONE, true) + "\n";

            foreach (int a in words)
                foreach (int b in words)
                    foreach (int c in words)
                        t += "[" + toEnglish(a) + " " + toEnglish(b) + " " + toEnglish(c) + "] " + respondTo(a, b, c, true) + "\n";
            string path = Application.persistentDataPath + "/responses.txt";
            var streamWriter = File.CreateText(path);
            streamWriter.WriteLine(t);
            streamWriter.Close();

        }

        private delegate void Appender(string s);

        /// <summary>
        /// Builds narration that mixes text with spoken words. Strings are copied as they are, and
        /// each int is written in uppercase inside quotes: a quote opens before the first int of a
        /// run and closes before the next string or at the end. For example, say("The frog nods.",
        /// GO, WATER) gives The frog nods. "GO WATER ." Arguments that are neither strings nor ints
        /// are ignored.
        /// </summary>
        public static string say(params object[] args)
        {
            // Fixed 512-character buffer, trimmed to pos at the end; longer output throws
            // IndexOutOfRangeException.
            char[] output = new char[512];
            int pos = 0;
            Appender append = delegate(string s)
            {
                foreach(char c in s)
                    output [pos++] = c;
            };

            // True while outside quoted speech.
            bool quotes = true;

            foreach (object s in args)
            {
                if (s is string)
                {
                    if (!quotes)
                        append("\" ");
                    append(s.ToString());
                    quotes = true;
                }
                if (s is int)
                {
                    if (quotes)
                        append(" \"");
                    append(toEnglish((int) s) + " ");
                    quotes = false;
                }
            }
            if (!quotes)
                append(".\"");
            Array.Resize (ref output, pos);
            return new string (output);
        }
    }
}
