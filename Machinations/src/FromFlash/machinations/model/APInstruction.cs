/*
 * Parses one line of an artificial player's script into an optional condition, a command word and
 * a parameter list, then carries it out each time Activate is called. The constructor splits the
 * text with StringUtils. The command is the text before the first '('. For "if", a parenthesised
 * condition is turned into postfix form and followed by the real command. Activate evaluates that
 * condition with MachinationsScriptExpression, handing it this instruction; GetVariable is the
 * lookup for pool, register and built-in names. Activate then dispatches to helpers that click
 * nodes, change interactive registers, end the turn, stop the diagram or pass activation to
 * another player.
 */
using Machinations.FromFlash.utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Machinations.FromFlash.machinations.model {
    public class APInstruction {
        /// <summary>
        /// Postfix form of the "if" condition; it stays null when the instruction has none, and
        /// then Activate runs the command unconditionally.
        /// </summary>
        private List<string> m_condition;
        private List<string> m_parameters;
        private string m_command;
        /// <summary>
        /// Index of the next parameter for firesequence/do and activate; it wraps with modulo, so
        /// it stays inside the parameter list between calls.
        /// </summary>
        private int m_counter;
        /// <summary>
        /// Number of times Activate got past the condition, readable in conditions as the variable
        /// actionsofcommand.
        /// </summary>
        private int m_actionsOfCommand;
        private ArtificialPlayer m_artifitialPlayer;

        public APInstruction(ArtificialPlayer artifitialPlayer, string instruction)
        {
            m_artifitialPlayer = artifitialPlayer;
            // GetCommand returns the text before the first '(' untrimmed, so its raw length is
            // what gets cut from the input before trimming; "fire(A)" gives "fire" and leaves
            // "(A)".
            m_command = StringUtils.GetCommand(instruction);
            instruction = instruction.Substring(m_command.Length);
            m_command = m_command.Trim();
            

            switch (m_command.ToLower()) {
                case "if":
                    // For "if(x>2) fire(A)" the remainder is "(x>2) fire(A)"; GetCondition takes
                    // "(x>2)" through its matching ')', leaving " fire(A)" to be split again into
                    // the real command and its parameters.
                    string condition = StringUtils.GetCondition(instruction);
                    instruction = instruction.Substring(condition.Length);
                    condition = condition.Trim();
                    m_condition = MachinationsScriptExpression.ToPostFix(condition);
                    m_command = StringUtils.GetCommand(instruction);
                    instruction = instruction.Substring(m_command.Length);
                    m_command = m_command.Trim();
                    break;
            }
                    
            // Text with no '(' yields no parameters, because the command consumed all of it; "()"
            // yields one empty parameter.
            m_parameters = StringUtils.GetParameters(instruction);
            for (int i = 0; i < m_parameters.Count; i++) {
                m_parameters[i] = m_parameters[i].Trim();
            }
            m_counter = 0;
            m_actionsOfCommand = 0;

            
        }

        /// <summary>
        /// A node with the caption, matched on the player's colour when colour coding is on, wins
        /// over the keywords, so a pool captioned "steps" hides the built-in variable. Pools give
        /// their resource count and registers their value.
        /// </summary>
        public double GetVariable(string variable) {
            MachinationsNode node;
            var graph = m_artifitialPlayer.Graph as MachinationsGraph;
            if (graph.ColorCoding) {
                node = graph.FindNodeByCaptionAndColor(variable, m_artifitialPlayer.Color);
            }
            else {
                node = graph.FindNodeByCaption(variable);
            }            

            if (node is Pool) {
                return (node as Pool).ResourceCount;
            }
            else if (node is Register) {
                return (node as Register).Value;
            }
            else {
                switch (variable.ToLower()) {                    
                    // pregen0 to pregen9 read the player's pregenerated random values by index.
                    case "pregen0":
                        return m_artifitialPlayer.PregeneratedRandom[0];
                    case "pregen1":
                        return m_artifitialPlayer.PregeneratedRandom[1];
                    case "pregen2":
                        return m_artifitialPlayer.PregeneratedRandom[2];
                    case "pregen3":
                        return m_artifitialPlayer.PregeneratedRandom[3];
                    case "pregen4":
                        return m_artifitialPlayer.PregeneratedRandom[4];
                    case "pregen5":
                        return m_artifitialPlayer.PregeneratedRandom[5];
                    case "pregen6":
                        return m_artifitialPlayer.PregeneratedRandom[6];
                    case "pregen7":
                        return m_artifitialPlayer.PregeneratedRandom[7];
                    case "pregen8":
                        return m_artifitialPlayer.PregeneratedRandom[8];
                    case "pregen9":
                        return m_artifitialPlayer.PregeneratedRandom[9];
                    case "random":
                        return RandomUtils.NextDouble();

                    case "actions":
                        return m_artifitialPlayer.ActionsExecuted;

                    case "steps":
                        return graph.Step;

                    case "actionsofcommand":
                        return m_actionsOfCommand;

                    case "actionsperstep":
                        return m_artifitialPlayer.ActionsPerStep;
                    // Unknown names raise a warning event on the graph and evaluate as 0 instead
                    // of failing.
                    default:
                        var errorMessage = "Cannot find pool, register or variable| labeled '"+variable+"'";
                        if (graph.ColorCoding)
                        {
                            errorMessage += " (color " + ColorsUtils.ToNiceString(m_artifitialPlayer.Color).ToLower() + ")";
                        }
                        m_artifitialPlayer.Graph.OnChanged("warning", errorMessage);
                        return 0;
                }
            }
        }

        /// <summary>
        /// Returns false when the condition evaluates to exactly 0 or the command word is unknown,
        /// and true otherwise, even if the named nodes are missing. The counter rises after the
        /// condition, so inside the condition actionsofcommand counts only earlier activations; an
        /// unknown command still raises it.
        /// </summary>
        public bool Activate() {
            if (m_condition != null) {
                double result = MachinationsScriptExpression.Evaluate(m_condition, this);
                if (result == 0) return false;
            }
            m_actionsOfCommand++;
            switch (m_command.ToLower()) {
                case "fire":
                    CommandFire();
                    return true;
                

                case "fireall":
                    CommandFireAll();
                    return true;
                

                case "firesequence":
                // The do and choose aliases share their handlers with firesequence and firerandom.
                case "do":
                    CommandFireSequence();
                    return true;
                

                case "firerandom":
                case "choose":
                    CommandFireRandom();
                    return true;
                
               
                case "increase":
                    ChangeRegister(1);
                    return true;
                

                case "decrease":
                    ChangeRegister(-1);
                    return true;
                    
                
                case "endturn":
                    EndTurn();
                    return true;
                   

                case "stopdiagram":
                    StopDiagram();
                    return true;
                    

                case "activate":
                    ActivateAp();
                    return true;
                    

                case "deactivate":
                    m_artifitialPlayer.Deactivate();
                    return true;
                    

                    
                default:
                    return false;
            }
        }

        private void ClickNode(MachinationsNode node) {
            if (node == null) return;
            node.Click();
            node.SetFiring();
         }

        /// <summary>
        /// Fires every node matching the caption, not just the first, so all duplicates fire; when
        /// none match, an error event is raised and nothing fires.
        /// </summary>
        private void FireNode(string caption) {
            MachinationsGraph graph = m_artifitialPlayer.Graph as MachinationsGraph;
            if (graph == null) return;

             
            List<MachinationsNode> nodesFound = null;
            if (graph.ColorCoding) {
                nodesFound = graph.FindAllNodesByCaptionAndColor(caption, m_artifitialPlayer.Color);
            }
            else {
                nodesFound = graph.FindAllNodesByCaption(caption);
            }
            if (nodesFound.Count < 1)
            {
                var errorMessage = "Cannot find node '"+caption+"'";
                if (graph.ColorCoding)
                {
                    errorMessage = errorMessage + "|(color " + ColorsUtils.ToNiceString(m_artifitialPlayer.Color).ToLower() + ")";
                }
                graph.OnChanged("error",  errorMessage);
            }
            else nodesFound.ForEach(ClickNode);
            
        }

        /// <summary>
        /// Only the first parameter is used; any further ones are ignored.
        /// </summary>
        private void CommandFire() {
            if (m_parameters.Count > 0) {
                FireNode(m_parameters[0]);
            }
        }

        /// <summary>
        /// Fires each parameter in order; a missing caption raises its own error and the remaining
        /// ones still fire.
        /// </summary>
        private void CommandFireAll() {
            m_parameters.ForEach(FireNode);
        }

        /// <summary>
        /// Fires one parameter per activation in turn: with (A,B,C) the calls fire A, B, C, then A
        /// again as m_counter wraps from 3 to 0.
        /// </summary>
        private void CommandFireSequence() {                
            if (m_parameters.Count > 0) {
                FireNode(m_parameters[m_counter]);
                m_counter++;
                m_counter %= m_parameters.Count ;
            }
        }

        private void CommandFireRandom() {
            if (m_parameters.Count > 0) {

                // Next's upper bound is exclusive, so the index falls in 0 to Count-1.
                int n = new Random().Next(m_parameters.Count);
                FireNode(m_parameters[n]);
               
            }
        }

        /// <summary>
        /// Only registers in interactive mode respond. The change is direction times ValueStep, so
        /// decrease on a register with step 5 sets an interaction of -5 before firing it.
        /// </summary>
        private void ChangeRegister(int direction) {
            var graph = m_artifitialPlayer.Graph as MachinationsGraph;
            if (m_parameters.Count > 0 && graph != null) {
                // With colour coding off, the colour is ignored, as in the other lookups.
                Register register = (graph.ColorCoding
                    ? graph.FindNodeByCaptionAndColor(m_parameters[0], m_artifitialPlayer.Color)
                    : graph.FindNodeByCaption(m_parameters[0])) as Register;
                if (register != null && register.ActivationMode == ActivationMode.Interactive) {
                    register.Interaction = direction * register.ValueStep;
                    register.Fire();
                }
            }
        }

        private void EndTurn() {
            var graph = m_artifitialPlayer.Graph as MachinationsGraph;
            // Setting the turn's action count to the per-turn limit uses up the remaining actions;
            // a limit of 0 or less leaves the count alone.
            if (graph != null && graph.ActionsPerTurn > 0) {
                graph.ActionsThisTurn = graph.ActionsPerTurn; 
            }
        }

        private void StopDiagram() {
            var graph = m_artifitialPlayer.Graph as MachinationsGraph;
            if (graph != null && graph.Running) {
                // The end argument is the first parameter when given, otherwise this player's
                // caption; a diagram that is not running is left untouched.
                graph.End(m_parameters.Count > 0 ? m_parameters[0] : m_artifitialPlayer.Caption);
            }
        }

        /// <summary>
        /// Hands control to the next artificial player named in the parameters, cycling like
        /// firesequence, then deactivates this player. The deactivation happens even when there are
        /// no parameters or the named node is not an artificial player.
        /// </summary>
        private void ActivateAp() {
            var graph = m_artifitialPlayer.Graph as MachinationsGraph;
            if (m_parameters.Count > 0 && graph != null) {
                MachinationsNode mn = graph.ColorCoding
                    ? graph.FindNodeByCaptionAndColor(m_parameters[m_counter], m_artifitialPlayer.Color)
                    : graph.FindNodeByCaption(m_parameters[m_counter]);
                m_counter++;
                m_counter = m_counter % (m_parameters.Count);
                (mn as ArtificialPlayer)?.Activate();
            }
            m_artifitialPlayer.Deactivate();
        }
    }

}
