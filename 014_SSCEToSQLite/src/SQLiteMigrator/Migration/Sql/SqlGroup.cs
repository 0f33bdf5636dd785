/*
 * Wraps a where-expression subtree in parentheses when rendered into the StringBuilder, and the
 * subtree's own visitor writes the inner text.
 */
using Dorleria.Toolkit.Collections;
using Dorleria.Toolkit.Patterns;
using System.Text;

namespace Dorleria.RalviDor.DB.Migrations.Sql {
    internal class SqlGroup : IVisitor<NamedObjectCollection, StringBuilder>, IWhereExpressionTree {
        private readonly IWhereExpressionTree _inner;

        public SqlGroup(IWhereExpressionTree innerTree) {
            _inner = innerTree;
        }

        void IVisitor<NamedObjectCollection, StringBuilder>.Visit(NamedObjectCollection arguments, StringBuilder sb) {
            // A group directly inside another group skips its own brackets, so any chain of nested
            // groups yields a single pair.
            if (_inner is SqlGroup) {
                ((IVisitor<NamedObjectCollection, StringBuilder>)_inner).Visit(arguments, sb);
                return;
            }

            sb.Append(" (");
            ((IVisitor<NamedObjectCollection, StringBuilder>)_inner).Visit(arguments, sb);
            sb.Append(") ");
        }
    }
}
