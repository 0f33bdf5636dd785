/*
 * Renders the conjunction of two where-expression subtrees into a shared StringBuilder, visiting
 * left then right with the same argument collection and joining them with AND.
 */
using Dorleria.Toolkit.Collections;
using Dorleria.Toolkit.Patterns;
using System.Text;

namespace Dorleria.RalviDor.DB.Migrations.Sql {
    internal class SqlAnd : IVisitor<NamedObjectCollection, StringBuilder>, IWhereExpressionTree {
        private readonly IWhereExpressionTree _leftSubTree;

        private readonly IWhereExpressionTree _rightSubTree;

        public SqlAnd(IWhereExpressionTree leftSubTree, IWhereExpressionTree rightSubTree) {
            _leftSubTree = leftSubTree;
            _rightSubTree = rightSubTree;
        }

        void IVisitor<NamedObjectCollection, StringBuilder>.Visit(NamedObjectCollection argument, StringBuilder sb) {
            var leftVisitor = _leftSubTree as IVisitor<NamedObjectCollection, StringBuilder>;
            // A subtree that is not a visitor cannot render itself, so a placeholder takes its
            // place and the AND still has both operands.
            if (leftVisitor == null) {
                sb.Append("???");
            } else {
                leftVisitor.Visit(argument, sb);
            }

            // No parentheses are added here; grouping is left to SqlGroup.
            sb.Append(" AND ");

            var rightVisitor = _rightSubTree as IVisitor<NamedObjectCollection, StringBuilder>;
            if (rightVisitor == null) {
                sb.Append("???");
            } else {
                rightVisitor.Visit(argument, sb);
            }

        }
    }
}
