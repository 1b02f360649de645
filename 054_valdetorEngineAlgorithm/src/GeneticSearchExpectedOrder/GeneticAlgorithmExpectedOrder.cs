/*
 * Searches with a genetic algorithm for an expected-order numbering of the log's activities that
 * gives the fewest variant groups. Each chromosome holds one number from 1 to N per activity,
 * aligned with the alphabetically sorted OrderedActivities. Fitness is computed by writing those
 * numbers into every event's ExpectedOrder value, rebuilding the log tables and counting variant
 * groups, so lower is better. Run starts from a random population. Each generation keeps an elite
 * and fills the rest through tournament selection, order crossover or cloning, and swap mutation.
 * It stops after Generations rounds or when the best score stalls. Every evaluation rewrites the
 * shared event log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;

namespace valdetor.Engine.Algorithm.GeneticSearchExpectedOrder {
    /// <summary>
    /// Pairs an activity name with its expected-order number.
    /// </summary>
    public record ActivityOrder(string Activity, int Order);
    public class GeneticAlgorithmExpectedOrder
    {
        readonly int PopulationSize;
        readonly int Generations;
        readonly double CrossoverRate;
        readonly double MutationRate;
        readonly int TournamentSize;
        readonly int ChromosomeLength;
        readonly Random RandomGenerator;
        readonly SuperLog EventLog;
        /// <summary>
        /// The constructor argument replaces the default of 50. It is the number of generations
        /// without a better best fitness after which Run stops early.
        /// </summary>
        readonly int NoChangesCutOut = 50;

        public GeneticAlgorithmExpectedOrder(SuperLog eventLog, int populationSize, int generations, int noChangesCutOut, double crossoverRate, double mutationRate, int tournamentSize) {
            EventLog = eventLog;
            // Adds the ExpectedOrder column only when it is missing, then names it as the log's
            // expected-order column.
            if (!EventLog.HasColumn("ExpectedOrder")) {
                EventLog.EventTable.AddColumnLater("ExpectedOrder", Model.TypeEnum.Int64, false, default(Model.SuperColumnType), null, null, "ExpectedOrder", DisplayFormatEnum.Number);
            }
            EventLog.EventTable.ExpectedOrderColumnName = "ExpectedOrder";

            var activities = eventLog.CaseView.GetAllActivities(false);
            // Sorting fixes each activity's position in every chromosome, and CalculateVariants
            // and GetActivityOrderedList rely on this same index mapping.
            OrderedActivities = activities.OrderBy(x => x).ToArray();
            PopulationSize = populationSize;
            Generations = generations;
            CrossoverRate = crossoverRate;
            MutationRate = mutationRate;
            TournamentSize = tournamentSize;
            ChromosomeLength = OrderedActivities.Length;
            RandomGenerator = new Random();
            NoChangesCutOut = noChangesCutOut;
        }

        public string[] OrderedActivities { get; private set; }

        List<Individual> InitializePopulation() {
            List<Individual> retVal = new List<Individual>();
            // Genes are 1..ChromosomeLength and each individual is a random shuffle of them, so
            // every chromosome is a permutation with no repeats.
            var x = Enumerable.Range(1, ChromosomeLength).ToArray();
            for (int i = 0; i < PopulationSize; i++) {
                var individual = new Individual(x.OrderBy(x => RandomGenerator.Next()).ToArray());
                CalculateFitness(individual);
                retVal.Add(individual);
            }

            return retVal;
        }

        /// <summary>
        /// Draws TournamentSize individuals with replacement and returns the one with the lowest
        /// variant count. TournamentSize must be at least 1, or First throws.
        /// </summary>
        Individual TournamentSelection(List<Individual> population) {
            List<Individual> selected = new List<Individual>();
            for (int i = 0; i < TournamentSize; i++) {
                int randIndex = RandomGenerator.Next(population.Count);
                selected.Add(population[randIndex]);
            }
            return selected.OrderBy(ind => ind.Fitness).First();
        }

        /// <summary>
        /// Order crossover keeps a slice of parent1 and fills the gaps with parent2's remaining
        /// genes in their order, so the child stays a permutation.
        /// </summary>
        Individual Crossover(Individual parent1, Individual parent2) {
            int length = parent1.Chromosome.Length;
            int[] child = new int[length];
            // -1 marks empty slots, and since genes start at 1 the Contains check never mistakes a
            // gap for a gene.
            Array.Fill(child, -1);
            int start = RandomGenerator.Next(length);
            // end is always below length. When start equals end nothing is copied, and the child
            // is parent2's order rotated to begin at end.
            int end = RandomGenerator.Next(start, length);
            for (int i = start; i < end; i++) {
                child[i] = parent1.Chromosome[i];
            }

            // Example with length 5, start 1 and end 3: parent1 [1,2,3,4,5] gives slots 1-2 the
            // genes 2 and 3. Parent2 [5,4,3,2,1] then puts 5 at 3, 4 at 4, skips 3 and 2, and
            // wraps 1 to 0, giving [1,2,3,5,4].
            var indexToInsert = end % length;
            foreach (var item in parent2.Chromosome) {
                if (!child.Contains(item)) {
                    child[indexToInsert] = item;
                    indexToInsert =  (indexToInsert + 1) % length;
                }
            }

            var retVal = new Individual(child);
            CalculateFitness(retVal);
            return retVal;
        }

        /// <summary>
        /// With probability MutationRate, swaps two random genes in place, which keeps the
        /// permutation. The indices may coincide and leave it unchanged, yet fitness is still
        /// recomputed.
        /// </summary>
        void Mutate(Individual individual) {
            if (RandomGenerator.NextDouble() < MutationRate) {
                int index1 = RandomGenerator.Next(individual.Chromosome.Length);
                int index2 = RandomGenerator.Next(individual.Chromosome.Length);
                int temp = individual.Chromosome[index1];
                individual.Chromosome[index1] = individual.Chromosome[index2];
                individual.Chromosome[index2] = temp;
                CalculateFitness(individual);
            }
        }

        public Individual Run() {
            var population = InitializePopulation();
            // generationsWithoutChange stores the index of the last generation that improved the
            // best fitness. Generation 0 overwrites both starting values.
            int lastBestFittness = int.MaxValue;
            int generationsWithoutChange = -1;
            int noChanges = 0;
            for (int generation = 0; generation < Generations; generation++) {
                List<Individual> offspring = new List<Individual>();

                // Elites are the lowest-fitness 5 percent, truncated: a population of 50 keeps 2,
                // and any population under 20 keeps none.
                var eliteCount = (int) (0.05 * PopulationSize);
                var eliteInPopulation = population.OrderBy(ind => ind.Fitness).Take(eliteCount).ToList();

                // Elites carry over as the same objects and are never mutated, so with at least
                // one elite the best score cannot rise between generations.
                offspring.AddRange(eliteInPopulation);
                while (offspring.Count < PopulationSize) {
                    Individual parent1 = TournamentSelection(population);
                    Individual parent2 = TournamentSelection(population);

                    Console.WriteLine($"Generation {generation + 1} of {Generations}, Fitness - Parent 1: {parent1.Fitness}, Parent 2: {parent2.Fitness}, Last Best: {lastBestFittness}[{generationsWithoutChange+1}], No Changes: {noChanges}");
                    Individual child;
                    if (RandomGenerator.NextDouble() < CrossoverRate) {
                        child = Crossover(parent1, parent2);
                    }
                    else {
                        // The clone is needed because Mutate swaps genes in place, and without it
                        // the mutation would also change parent1, which may be an elite already in
                        // offspring.
                        child = new Individual((int[])parent1.Chromosome.Clone());
                        CalculateFitness(child);
                    }
                    Mutate(child);
                    offspring.Add(child);
                }

                population = offspring;
                var thisGenerationBest = population.Min(ind => ind.Fitness);

                if (generation == 0) {
                    lastBestFittness = thisGenerationBest;
                    generationsWithoutChange = generation;
                }
                else {                    
                    if (thisGenerationBest < lastBestFittness) {
                        lastBestFittness = thisGenerationBest;
                        generationsWithoutChange = generation;
                    }
                }
                // With a cutoff of 50 and the last improvement in generation 10, the loop breaks
                // in generation 60.
                noChanges = generation - generationsWithoutChange;
                if (noChanges >= NoChangesCutOut) {
                    Console.WriteLine($"--- Fittness hasn't gotten better in 10 Generations. Generation {generation + 1} of {Generations}: Best Fitness = {thisGenerationBest} ---");
                    break;
                }
                Console.WriteLine($"--- Generation {generation + 1} of {Generations}: Best Fitness = {thisGenerationBest} ---");
            }

            // The event log still holds the ExpectedOrder values of the last individual evaluated,
            // not necessarily those of this one.
            return population.OrderBy(ind => ind.Fitness).First();
        }

        public void CalculateFitness(Individual individual) {
            individual.Fitness = CalculateVariants(individual.Chromosome);
        }

        /// <summary>
        /// Maps each activity to its gene and writes it to every event, then rebuilds the tables
        /// and counts the variant groups, passing true to GetVariantGroups. An event whose activity
        /// is not in OrderedActivities makes the dictionary lookup throw KeyNotFoundException.
        /// </summary>
        public int CalculateVariants(int[] chromosome) {
            Dictionary<string, int> OrderPerActivity = new Dictionary<string, int>();
            for (int i = 0; i < OrderedActivities.Length; i++) {
                OrderPerActivity.Add(OrderedActivities[i], chromosome[i]);
            }

            var events = EventLog.CaseView.GetAllEvents();
            foreach (var e in events) {
                var expectedOrder = OrderPerActivity[e.Activity];
                e.SetValue("ExpectedOrder", expectedOrder);
            }
            EventLog.FinishTables(false);
            var variants = EventLog.CaseView.GetVariantGroups(true).Length;
            Console.Write($"{variants}, ");
            return variants;
        }

        /// <summary>
        /// Sorts the activities ascending by their gene, giving them in expected order, and since
        /// genes are 1..N no two tie.
        /// </summary>
        public ActivityOrder[] GetActivityOrderedList(Individual bestIndividual) {
            List<ActivityOrder> activityOrders = new List<ActivityOrder>();
            for (int i = 0; i < bestIndividual.Chromosome.Length; i++) {
                string key = OrderedActivities[i];
                int value = bestIndividual.Chromosome[i];
                activityOrders.Add(new ActivityOrder(key, value));
            }

            var orderedList = activityOrders.OrderBy(a => a.Order);
            return orderedList.ToArray();
        }
    }

    /// <summary>
    /// Fitness starts at int.MaxValue, the worst possible score, until CalculateFitness sets the
    /// variant count. Every individual is evaluated before it joins a population.
    /// </summary>
    public class Individual {
        public int[] Chromosome { get; set; }
        public int Fitness { get; set; }
        public Individual(int[] chromosome) {
            Chromosome = chromosome;
            Fitness = int.MaxValue;
        }
    }
}
